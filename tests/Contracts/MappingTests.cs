/*
 * Checks the mappings between ERP JSON and the command model. Underscored and @-prefixed field
 * names must map to model properties and back again. A nested object that repeats a field name
 * must not overwrite the top-level value. A list response is read from its value array.
 */
using System.Linq;
using Contracts.Mapping;
using Newtonsoft.Json;
using Xunit;

namespace Tests.Contracts
{
    public class MappingTests
    {
        /// <summary>
        /// An OData-style list payload. The records sit under value, each with its own etag, and
        /// they differ only in key and Processed flag.
        /// </summary>
        private const string ListResponse = @"{""@odata.context"":""x"",""value"":[
            {""@odata.etag"":""W/1"",""Id"":""7"",""API_Category"":""Booking"",""PK_1_Field_Value"":""BK-77"",""Processed"":false},
            {""@odata.etag"":""W/2"",""Id"":""8"",""API_Category"":""Booking"",""PK_1_Field_Value"":""BK-78"",""Processed"":true}]}";

        [Fact]
        public void ERP_field_names_map_onto_the_model_and_back()
        {
            var single = Mapping.Dynamic_NorneFenNavApiCommandsGetModel(JsonConvert.DeserializeObject(@"{""PK_1_Field_Value"":""BK-77"",""@odata.etag"":""W/1"",""Processed"":true}"));
            Assert.Equal("BK-77", single.PkFieldValue_1);
            Assert.Equal("W/1", single.OdataEtag);
            Assert.True(single.Processed);
            // Links holds a second PK_1_Field_Value, and the top-level BK-77 must win.
            var nested = Mapping.Dynamic_NorneFenNavApiCommandsGetModel(JsonConvert.DeserializeObject(@"{""PK_1_Field_Value"":""BK-77"",""Links"":{""PK_1_Field_Value"":""BK-00""}}"));
            Assert.Equal("BK-77", nested.PkFieldValue_1);

            var back = JsonConvert.SerializeObject(Mapping.NorneFenNavApiCommandsGetModel_Dynamic(single));
            Assert.Contains(@"""PK_1_Field_Value"":""BK-77""", back);

            var list = Mapping.Dynamic_IEnumerable_GetModel(JsonConvert.DeserializeObject(ListResponse)).ToList();
            Assert.Equal(new[] { "BK-77", "BK-78" }, list.Select(x => x.PkFieldValue_1));
            Assert.Equal(new[] { false, true }, list.Select(x => x.Processed));
        }
    }
}
