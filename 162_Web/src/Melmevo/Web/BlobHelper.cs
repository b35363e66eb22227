/*
 * Uploads local files to Azure Blob Storage and builds blob URIs through one BlobServiceClient
 * made at construction. Container names are lowercased, and a missing container is created before
 * upload.
 */
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;
using System.IO;
using System.Threading.Tasks;

namespace Melmevo.Web
{
    public class BlobHelper
    {
        private readonly BlobServiceClient blobServiceClient;

        /// <summary>
        /// The string goes to the BlobServiceClient constructor that takes a connection string.
        /// </summary>
        public BlobHelper(string storageAccountKey)
        {
            blobServiceClient = new BlobServiceClient(storageAccountKey);
        }

        public async Task UploadFile(string containerName, string fileName)
        {
            // The blob name is the lowercased file name without its directory, e.g.
            // "/data/Report.CSV" becomes "report.csv"; the file itself is still opened by the
            // original path.
            string blobName = fileName.ToLower();

            BlobContainerClient blobContainerClient = blobServiceClient.GetBlobContainerClient(containerName.ToLower());

            if (!await blobContainerClient.ExistsAsync())
            {
                await blobContainerClient.CreateAsync(PublicAccessType.None);
            }

            BlockBlobClient blobClient = blobContainerClient.GetBlockBlobClient(Path.GetFileName(blobName));

            using FileStream fileStream = File.OpenRead(fileName);
            await blobClient.UploadAsync(fileStream);
        }

        public System.Uri GetUriForBlob(string containerName, string fileName)
        {
            // The URI is built locally, without contacting the service or checking that the blob
            // exists.
            return blobServiceClient.GetBlobContainerClient(containerName.ToLower()).GetBlockBlobClient(Path.GetFileName(fileName)).Uri;
        }
    }
}
