/*
 * Models a user with a string identity, name fields, and decimal, double, int, DateTime,
 * DateTimeOffset and bool values, each as a non-nullable property and a nullable one suffixed with
 * 1. Nested holds one UserNestedModel, which repeats these scalar fields. NestedModels holds many
 * UserNestedListModel entries, each with an int identity. Nested, NestedModels and Comments all
 * start non-null.
 */
using System;
using System.Collections.Generic;
using Common.Data;

namespace Contracts
{
    public class UserModel : IdentityModel<string>
    {
        public string FirstName { get; set; }

        public string FullName { get; set; }

        public string LastName { get; set; }

        public decimal DCount { get; set; }

        public decimal? DCount1 { get; set; }

        public double FCount { get; set; }

        public double? FCount1 { get; set; }

        public int ICount { get; set; }

        public int? ICount1 { get; set; }

        public DateTime DateTime { get; set; }

        public DateTime? DateTime1 { get; set; }

        public DateTimeOffset DateTimeOffset { get; set; }

        public DateTimeOffset? DateTimeOffset1 { get; set; }

        public bool Boolean { get; set; }

        public bool? Boolean1 { get; set; }

        /// <summary>
        /// Starts as a fresh instance, so members can be read without a null check unless it is
        /// later set to null.
        /// </summary>
        public UserNestedModel Nested { get; set; } = new UserNestedModel();

        public IEnumerable<UserNestedListModel> NestedModels { get; set; } = new List<UserNestedListModel>();

        public string Comment { get; set; }
        public IEnumerable<string> Comments { get; set; } = new List<string>();
    }

    /// <summary>
    /// List entry with an int identity and a single count.
    /// </summary>
    public class UserNestedListModel : IdentityModel<int>
    {
        public int ICount2 { get; set; }
    }

    /// <summary>
    /// Inherits the int identity and ICount2 from the list entry, then repeats the user's name and
    /// scalar fields.
    /// </summary>
    public class UserNestedModel : UserNestedListModel
    {
        public string FirstName { get; set; }

        public string FullName { get; set; }

        public string LastName { get; set; }

        public decimal DCount { get; set; }

        public decimal? DCount1 { get; set; }

        public double FCount { get; set; }

        public double? FCount1 { get; set; }

        public int ICount { get; set; }

        public int? ICount1 { get; set; }

        public DateTime DateTime { get; set; }

        public DateTime? DateTime1 { get; set; }

        public DateTimeOffset DateTimeOffset { get; set; }

        public DateTimeOffset? DateTimeOffset1 { get; set; }

        public bool Boolean { get; set; }

        public bool? Boolean1 { get; set; }
    }
}
