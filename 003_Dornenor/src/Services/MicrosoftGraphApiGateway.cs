/*
 * Fetches the signed-in user's drive root from Microsoft Graph using a bearer token and
 * deserializes the JSON body into GetDriveRootResult.
 */
using Dornenor.Serializers;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Dornenor.Services
{
    public class MicrosoftGraphApiGateway
    {
        const string GRAPH_API_HOST = "https://graph.microsoft.com";

        public MicrosoftGraphApiGateway(Serializer serializer)
        {
            Serializer = serializer;
        }

        private Serializer Serializer { get; }

        public async Task<GetDriveRootResult> GetDriveRoot(string graphToken)
        {
            // A new handler and client are created and disposed for each call, with certificate
            // revocation checking turned on.
            using var handler = new HttpClientHandler
            {
                CheckCertificateRevocationList = true
            };
            using var graphClient = new HttpClient(handler)
            {
                BaseAddress = new Uri(GRAPH_API_HOST)
            };

            graphClient.DefaultRequestHeaders.Remove("Authorization");
            graphClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + graphToken);

            using var response = await graphClient.GetAsync("/v1.0/me/drive/root").ConfigureAwait(false);

            // Any non-success status throws HttpRequestException before the body is read, so
            // callers never deserialize an error payload.
            response.EnsureSuccessStatusCode();
            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            return Serializer.Deserialize<GetDriveRootResult>(content);
        }
    }
}
