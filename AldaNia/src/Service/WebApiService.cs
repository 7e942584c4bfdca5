using System.Collections.Generic;
using System.Threading.Tasks;
using DistributorWave.Model;
using AldaNia.SeriLog;
using static AldaNia.Model.WebApiHelper;

namespace AldaNia.Service
{
    /// <summary>
    /// Calls the back end's web API (WebApiHelper, base address from the WebApiBaseUrl setting) for the
    /// software images of a unit and the port configs of a job.
    /// </summary>
    public class WebApiService
    {
        private readonly string _baseApiMethod;
        private readonly IDWLogger _logger;

        private WebApiService( IDWLogger logger )
        {
            _logger = logger;
            _baseApiMethod = "api/Tools/";
        }

        /// <summary>
        /// A service for calling the named web API method.
        /// </summary>
        public static Task<WebApiService> CreateWebApiService( string method, IDWLogger logger )
        {
            logger.LogInfo( $"WebApiService.CreateWebApiService: {method}" );
            return Task.FromResult( new WebApiService( logger ) );
        }

        /// <summary>
        /// The approved job of the SKU and the images it lists for the unit; job 0 and no images when
        /// the SKU has no approved job.
        /// </summary>
        public async Task<SoftwareImagesWithAprrovedJobID> ReturnSoftwareImagesAsync( ulong uniqueId, string sku, bool isMultiCu )
        {
            _logger.LogInfo( $"WebApiService.ReturnSoftwareImagesAsync: {uniqueId:X16}, {sku}, {isMultiCu}" );
            var request = new BuildUpgradeFilelistFromSKURequestModel
            {
                UniqueID = uniqueId,
                Sku = sku,
                IsMultiCu = isMultiCu
            };
            return await Task.Factory.StartNew( () =>
            {
                return PostRequestAndProcessReponse<SoftwareImagesWithAprrovedJobID>( _baseApiMethod + "ReturnSoftwareImages", request, _logger );
            } );
        }

        /// <summary>
        /// The port configs (port and job type) of the job.
        /// </summary>
        public async Task<List<PortConfig>> GetPortConfigsAsync( int jobId )
        {
            _logger.LogInfo( $"WebApiService.GetPortConfigsAsync: {jobId}" );
            var request = new GetPortConfigRequestModel
            {
                JobID = jobId
            };
            return await Task.Factory.StartNew( () =>
            {
                return PostRequestAndProcessReponse<List<PortConfig>>( _baseApiMethod + "GetPortConfigs", request, _logger );
            } );
        }
    }
}
