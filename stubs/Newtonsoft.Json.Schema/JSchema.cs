// Stand-in for the licensed Json.NET Schema package (not served here): only the members that
// RegistrationRestProvider calls. Parsing and validation are handed on to NJsonSchema.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Newtonsoft.Json.Schema
{
    /// <summary>
    /// A parsed JSON schema.
    /// </summary>
    public class JSchema
    {
        private JSchema(NJsonSchema.JsonSchema schema)
        {
            Schema = schema;
        }

        internal NJsonSchema.JsonSchema Schema { get; }

        public static JSchema Parse(string json)
        {
            return new JSchema(NJsonSchema.JsonSchema.FromJsonAsync(json).GetAwaiter().GetResult());
        }
    }

    public static class JSchemaExtensions
    {
        /// <summary>
        /// Validates the token against the schema; errorMessages holds every violation and is empty
        /// when the token is valid.
        /// </summary>
        public static bool IsValid(this JToken source, JSchema schema, out IList<string> errorMessages)
        {
            errorMessages = schema.Schema.Validate(source).Select(error => error.ToString()).ToList();
            return errorMessages.Count == 0;
        }
    }

    /// <summary>
    /// The licence registration of the real package. This stand-in holds no key and accepts none.
    /// </summary>
    public static class License
    {
        public static void RegisterLicense(string license)
        {
            throw new InvalidOperationException("License registration is refused: this is a stand-in for Json.NET Schema.");
        }
    }
}
