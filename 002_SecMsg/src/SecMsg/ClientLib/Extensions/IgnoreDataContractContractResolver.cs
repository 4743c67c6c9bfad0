/*
 * Makes Json.NET treat DataContract-annotated types as if they had no such annotation. Every
 * public member is serialized, not only DataMember ones, no property is required, and null values
 * are left out. Both contract hooks apply the same per-property reset, and the object contract is
 * then forced to opt-out serialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace SecMsg.ClientLib.Extensions
{
    // Use Json.NET attributes if specified and ignoring DataContract attributes
    // https://stackoverflow.com/questions/17074413/data-not-all-returned-from-rest-service/17075822#17075822
    // https://stackoverflow.com/questions/20025320/how-to-disable-datacontract-reflection-using-json-net
    internal class IgnoreDataContractContractResolver : DefaultContractResolver
    {
        private static MemberSerialization RemoveDataContractAttributeMemberSerialization(Type type, MemberSerialization memberSerialization)
        {
            // Json.NET selects OptIn for DataContract types; a type that also carries JsonObject
            // keeps its own choice.
            if (memberSerialization == MemberSerialization.OptIn)
            {
                // A Nullable<T> is checked through T, whose attributes are the ones that matter.
                type = Nullable.GetUnderlyingType(type) ?? type;
                var dataContractAttribute = type.BaseTypesAndSelf().Select(t => t.GetCustomAttribute<DataContractAttribute>())
                    .FirstOrDefault(a => a != null);
                var jsonObject = type.GetCustomAttribute<JsonObjectAttribute>();
                if (dataContractAttribute != null && jsonObject == null)
                    memberSerialization = MemberSerialization.OptOut;
            }
            return memberSerialization;
        }

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            var list = base.CreateProperties(type, RemoveDataContractAttributeMemberSerialization(type, memberSerialization));

            foreach (var p in list)
            {
                // Clearing Required lets missing members deserialize without an error.
                p.Required = Newtonsoft.Json.Required.Default;
                p.NullValueHandling = NullValueHandling.Ignore;
            }

            return list;
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            var contract = base.CreateObjectContract(objectType);

            // Otherwise ignore all json.net attributes
            contract.ItemRequired = Required.AllowNull;
            // This overrides whatever MemberSerialization the base chose, including a JsonObject
            // setting that the earlier check kept.
            contract.MemberSerialization = MemberSerialization.OptOut;

            foreach (var p in contract.Properties)
            {
                p.Required = Newtonsoft.Json.Required.Default;
                p.NullValueHandling = NullValueHandling.Ignore;
            }

            return contract;
        }
    }
}
