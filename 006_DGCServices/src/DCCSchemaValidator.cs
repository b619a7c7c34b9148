/*
 * Checks a JSON string against a JSON schema read from an embedded assembly resource, using
 * JsonSchema.Net. Validate first makes sure the schema text is cached through InitializeSchema,
 * then parses the input, evaluates it and returns validity plus a joined error message. A missing
 * resource or any parse or evaluation exception ends in a result carrying only a message.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using DGC.Contract;
using DGC.Contract.Model;
using Json.Schema;

namespace DGC.Services
{
    public class DCCSchemaValidator : IDCCSchemaValidator
    {
        /// <summary>
        /// Stays empty until the resource is found, so a missing resource is looked up again on
        /// every call.
        /// </summary>
        private string _schema;
        public SchemaValidationResult Validate(string dccJsonString)
        {
            if (!InitializeSchema())
            {
                return new SchemaValidationResult
                {
                    Message = "Missing json schema.",
                };
            }

            try
            {
                using var document = JsonDocument.Parse(dccJsonString);
                var instance = document.RootElement;
                var schema = JsonSchema.FromText(_schema);
                // List output flattens nested results into Details, letting every error be
                // collected in one pass below.
                var result = schema.Evaluate(instance, new EvaluationOptions { OutputFormat = OutputFormat.List });

                // Each error becomes "location: message", joined with "; ", so two failures give
                // "/a: e1; /b: e2".
                return new SchemaValidationResult
                {
                    Success = result.IsValid,
                    Message = result.IsValid ? null : string.Join("; ", result.Details.Where(d => d.HasErrors)
                        .SelectMany(d => d.Errors.Values.Select(e => $"{d.InstanceLocation}: {e}"))),
                };
            }
            catch (Exception ex)
            {
                return new SchemaValidationResult
                {
                    Message = ex.Message,
                };
            }
        }

        private bool InitializeSchema()
        {
            // A blank cached value counts as not loaded, so the resource is read again.
            if (string.IsNullOrWhiteSpace(_schema))
            {
                var assembly = typeof(DCCSchemaValidator).GetTypeInfo().Assembly;
                var stream = assembly.GetManifestResourceStream("DGC.Services.Data.DCCSchema.json");
                if (stream != null)
                {
                    using (var reader = new StreamReader(stream))
                    {
                        _schema = reader.ReadToEnd();
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }
    }
}
