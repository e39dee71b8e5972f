/*
 * Carries the drive root's web address, read from the JSON "webUrl" field.
 */
using System;
using System.Text.Json.Serialization;

namespace Dornenor.Services
{
    public class GetDriveRootResult
    {
        [JsonPropertyName("webUrl")]
        public Uri WebUrl { get; set; }
    }
}
