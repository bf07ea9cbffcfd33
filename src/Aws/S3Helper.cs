using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Brirelor.AppHelper;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Brirelor.Aws
{
    /// <summary>
    /// Holds one static S3 client for all uploads, created when the type is first used.
    /// </summary>
    class S3Helper
    {
        private const string bucketName = "brirelor-app";
        private const string accesKey = "YOUR_AWS_ACCESS_KEY";
        private const string secretKey = "YOUR_AWS_SECRET_KEY";


        // Amazon S3 in us-east-1, unless the setting ReportsServiceUrl (or the appSettings key of that
        // name) names another S3 endpoint, such as the back-end stand-in (README).
        static IAmazonS3 s3Client = string.IsNullOrEmpty(ReportsServiceUrl)
            ? new AmazonS3Client(accesKey, secretKey, RegionEndpoint.USEast1)
            : new AmazonS3Client(accesKey, secretKey, new AmazonS3Config { ServiceURL = ReportsServiceUrl, ForcePathStyle = true });

        private static string ReportsServiceUrl =>
            AppConfigHelper.GetConfigStringValue(nameof(Properties.Settings.ReportsServiceUrl), Properties.Settings.Default.ReportsServiceUrl);

        public static Common.Abstractions.ILogger logger = LogWrapper.GetLogger("S3Helper");

        /// <summary>
        /// Use this method to upload report file from client to S3 server.
        /// </summary>
        /// <param name="reportedBugFile">Report file (zip)</param>
        /// <returns>Status of upload file to s3 server</returns>
        public static async Task<bool> UploadReportedBugFile(string reportedBugFile)
        {
            // Failures never reach the caller; S3 errors and any other exception are logged and
            // come back as false.
            try
            {
                PutObjectRequest putRequest = new PutObjectRequest
                {
                    BucketName = bucketName,
                    Key = "win/reports/manual/" + Path.GetFileName(reportedBugFile),
                    FilePath = reportedBugFile
                };

                await s3Client.PutObjectAsync(putRequest);
            }
            catch (AmazonS3Exception e)
            {
                logger.LogError("Error encountered ***. Message:'{0}' when writing an object", e.Message);
                return false;
            }
            catch (Exception e)
            {
                logger.LogError("Unknown encountered on server. Message:'{0}' when writing an object", e.Message);
                return false;
            }
            return true;
        }
    }
}
