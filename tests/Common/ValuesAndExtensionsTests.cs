/*
 * Checks shared value types and extension methods: byte serialization round trips, paging flags,
 * unit-bearing values, calendar bounds, conversions, the overridable clock, type and list helpers,
 * claim lookup and query-string building. Most tests build their inputs inline and assert only on
 * returned values. The clock test is the exception: it changes process-wide SystemTime state, so
 * it must clear that state in its finally block before other tests read the time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using Common;
using Common.Collections;
using Common.Data;
using Common.Queries;
using Common.Security.Claims;
using Common.Serialization;
using Newtonsoft.Json;
using Xunit;

namespace Tests.Common
{
    public class ValuesAndExtensionsTests
    {
        /// <summary>
        /// Small IIdentityModel used for paging, serialization and GetById. Id is typed object, so
        /// GetById compares a boxed int against the key it is given.
        /// </summary>
        public class Item : IIdentityModel
        {
            public object Id { get; set; }
            public string Name { get; set; }
        }

        [Fact]
        public void Deserialize_reads_what_AsBytes_writes_and_refuses_a_type_the_target_does_not_know()
        {
            // A page with one item, page number 1 and size 10. The round trip is read back through
            // the IPaged interface, not the concrete Paged type.
            var page = new Paged<Item>(new List<Item> { new Item { Id = 1, Name = "a" } }, 1, 10, 0);
            Assert.Equal("a", Assert.Single(page.AsBytes().Deserialize<IPaged<Item>>()).Name);

            // Reading an Item's bytes back as plain object must throw JsonSerializationException
            // instead of returning an untyped value.
            Assert.Throws<JsonSerializationException>(() => new Item { Name = "a" }.AsBytes().Deserialize<object>());
        }

        [Fact]
        public void An_empty_known_total_and_a_page_size_of_zero_are_each_the_last_page()
        {
            // An empty page whose known total is 0 ends the paging. The items-only constructor
            // below is expected to act as a page size of zero, so it also reports the last page.
            Assert.True(new Paged<int>(new int[0], 0, 20, 0).IsLastPage);
            Assert.True(new Paged<int>(new[] { 1, 2 }).IsLastPage);
        }

        [Fact]
        public void Sizes_distances_numbers_and_percentages_read_in_their_own_units()
        {
            Assert.Equal("512 KB", DataSize.FromKilobytes(512).ToString());
            // One metre is about 1.094 yards, so the check at two decimal places expects 1.09.
            Assert.Equal(1.09, Distance.FromMetres(1).TotalYards.Value, 2);
            // A default Number must print as 0 rather than throw.
            Assert.Equal("0", default(Number).ToString());
            // Find gives the share of 200 at 12.5 percent: 200 × 12.5 / 100 = 25.
            Assert.Equal(25f, Percentage.Find(200, 12.5));
        }

        [Fact]
        public void Month_and_day_ends_keep_to_the_given_month_and_offset()
        {
            // From a mid-month 14:00 start, EndOfMonth is one millisecond before the next month
            // begins. BeginningOfNextMonth is midnight on that month's first day. Both drop the
            // time of day.
            var afternoon = new DateTime(2026, 1, 15, 14, 0, 0);
            Assert.Equal(new DateTime(2026, 2, 1).AddMilliseconds(-1), afternoon.EndOfMonth());
            Assert.Equal(new DateTime(2026, 2, 1), afternoon.BeginningOfNextMonth());

            // The offset variants must keep the +2 hour offset instead of moving to UTC or local
            // time. EndOfDay is one millisecond before the next midnight in that same offset.
            var offset = new DateTimeOffset(afternoon, TimeSpan.FromHours(2));
            Assert.Equal(new DateTimeOffset(2026, 2, 1, 0, 0, 0, offset.Offset).AddMilliseconds(-1), offset.EndOfMonth());
            Assert.Equal(new DateTimeOffset(2026, 2, 1, 0, 0, 0, offset.Offset), offset.BeginningOfNextMonth());
            Assert.Equal(new DateTimeOffset(2026, 1, 16, 0, 0, 0, offset.Offset).AddMilliseconds(-1), offset.EndOfDay());
            Assert.Equal(offset.Offset, offset.EndOfDay().Offset);
        }

        [Fact]
        public void A_null_DateDifference_compares_without_throwing()
        {
            // Comparing a null DateDifference with == and != must not dereference either side.
            DateDifference none = null;
            Assert.True(none == null);
            Assert.True(new DateDifference(DateTime.Today, DateTime.Today) != none);
        }

        [Fact]
        public void Conversions_parse_and_lookups_find_the_plain_value()
        {
            // A boxed long 2 becomes the enum member whose number is 2, so the conversion goes
            // through the underlying value.
            Assert.Equal(DayOfWeek.Tuesday, ((object)2L).ConvertTo<DayOfWeek>());
            // A decimal point yields decimal 1234.5. Digits alone yield int 12345. The thousands
            // separator is accepted in both cases.
            Assert.Equal(1234.5m, "1,234.5".ParseToObject());
            Assert.Equal(12345, "12,345".ParseToObject());
            // A one-element key array is unwrapped to the element itself.
            Assert.Equal(5, new FetchByIdQuery(new object[] { 5 }).Id);
            Assert.Equal("b", new[] { new Item { Id = 1, Name = "a" }, new Item { Id = 2, Name = "b" } }.GetById(2).Name);
        }

        [Fact]
        public void Setting_the_time_back_after_forward_is_not_ignored()
        {
            // SystemTime is shared by every test. The finally block clears both global and
            // per-thread overrides so later tests see the real clock.
            try
            {
                SystemTime.SetGlobal(DateTime.Now.AddDays(1));
                // A second, earlier global override must replace the first rather than be ignored,
                // so Now reads a day back.
                SystemTime.SetGlobal(DateTime.Now.AddDays(-1));
                Assert.True(SystemTime.Now < DateTime.Now);
                SystemTime.ClearGlobal();

                // The per-thread override must follow the same rule: the later call wins even when
                // it sets the time back.
                SystemTime.SetCurrentThread(DateTime.Now.AddDays(1));
                SystemTime.SetCurrentThread(DateTime.Now.AddDays(-1));
                Assert.True(SystemTime.Now < DateTime.Now);
            }
            finally
            {
                SystemTime.Clear();
            }
        }

        [Fact]
        public void Type_helpers_search_the_given_assemblies_and_the_type_itself()
        {
            // Extension methods for string are searched only in the given assembly, and
            // ParseToObject must be found there.
            Assert.Contains(typeof(string).GetExtensionMethods(typeof(StringExtensions).Assembly), m => m.Name == nameof(StringExtensions.ParseToObject));
            // IsA must accept an open generic definition and match a closed type built from it.
            Assert.True(typeof(List<int>).IsA(typeof(List<>)));
        }

        [Fact]
        public void MoveTo_the_last_slot_keeps_an_equal_item()
        {
            var list = new List<int> { 1, 2, 1 };
            // Moving index 0 to the last index 2 takes the first 1 out and puts it at the end,
            // giving 2, 1, 1. The equal 1 already in the list must be kept.
            list.MoveTo(0, 2);
            Assert.Equal(new[] { 2, 1, 1 }, list);
        }

        [Fact]
        public void GetClaimValuesByType_reads_the_only_identity()
        {
            // A principal with a single identity holding one role claim. The lookup must return
            // just that claim's value.
            var principal = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Role, "driver") }));
            Assert.Equal(new[] { "driver" }, principal.GetClaimValuesByType(ClaimTypes.Role));
        }

        public class Filter
        {
            public string Name { get; set; }
            public int[] Ids { get; set; }
        }

        [Fact]
        public void ToQueryString_applies_OnKey_and_OnValue_to_every_pair()
        {
            // Each pair passes through both callbacks. Name becomes name=[a], and the one-element
            // Ids becomes ids=[1].
            var query = new Filter { Name = "a", Ids = new[] { 1 } }.ToQueryString(o => { o.OnKey = k => k.ToLower(); o.OnValue = v => $"[{v}]"; });
            Assert.Equal("name=[a]&ids=[1]", query);
        }
    }
}
