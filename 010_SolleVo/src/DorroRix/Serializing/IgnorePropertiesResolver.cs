/*
 * A Json.NET contract resolver that leaves the listed properties out of serialized output,
 * matching each one by its JSON property name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;

namespace VisuPress.Serializing
{
    /// <summary>
    /// Contract resolver which skips the serialization of the given property names.
    /// </summary>
    public class IgnorePropertiesResolver : DefaultContractResolver
    {
        [NotMapped]
        private readonly HashSet<string> ignoreProps;

        public IgnorePropertiesResolver(IEnumerable<string> propNamesToIgnore)
        {
            ignoreProps = new HashSet<string>(propNamesToIgnore);
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            // The check uses the JSON name after any renaming and the set's default case-sensitive
            // comparison; a matched property is still read when deserializing.
            if (ignoreProps.Contains(property.PropertyName))
            {
                property.ShouldSerialize = _ => false;
            }
            return property;
        }
    }
}
