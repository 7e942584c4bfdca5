/*
 * Builds the software image list for a SKU. It fetches the images and the approved job id from the
 * web API, then reorders them so a single config image comes last. It then appends one PortConfig
 * image for each port config returned for that job. A port image is built only when that port's
 * unique id can be read from the serial engine port service. UniqueId and IsMutiCu are read on
 * every fetch, so changing them affects the next request.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DistributorWave.Model;
using AldaNia.SeriLog;

namespace AldaNia.Service
{
    public class SoftwareImageCacheService
    {
        public bool IsMutiCu { get; set; }
        public ulong UniqueId { get; set; }

        private readonly IDWLogger _logger;
        private readonly ISerialEnginePortService _portService;

        /// <summary>
        /// uniqueId and isMutiCu only seed the settable properties; the logger and port service
        /// stay fixed for the instance's lifetime.
        /// </summary>
        public SoftwareImageCacheService( IDWLogger logger, ISerialEnginePortService portService, ulong uniqueId, bool isMutiCu = false )
        {
            _logger = logger;
            _portService = portService;
            UniqueId = uniqueId;
            IsMutiCu = isMutiCu;
        }

        /// <summary>
        /// Rebuilds SoftwareImages so every non-config image keeps its order and a single config
        /// image goes last. If the list holds several JobTypeConfig or PortConfig entries, only the
        /// last one seen is kept and the rest are dropped.
        /// </summary>
        private void ReArrangeSequence(SoftwareImagesWithAprrovedJobID resultModel)
        {
            var imagesResult = new List<SoftwareUpdateFileType>();
            SoftwareUpdateFileType portConfig = null;
            foreach( var imageFileType in resultModel.SoftwareImages )
            {
                // Example: [A, JobTypeConfig C, B] rebuilds to [A, B, C], and [PortConfig P, A,
                // JobTypeConfig C] rebuilds to [A, C] with P dropped.
                if( imageFileType.ImageType == IMAGETYPES.JobTypeConfig || imageFileType.ImageType == IMAGETYPES.PortConfig )
                {
                    portConfig = imageFileType;
                    if( imageFileType.ImageType == IMAGETYPES.JobTypeConfig )
                    {
                        // The main config image is a reference-type object, so pinning it to port
                        // 1 changes the caller's object in place. Each of its files is given the
                        // same PortID.
                        portConfig.PortID = 1;
                        foreach( var imageFile in portConfig.Files )
                        {
                            imageFile.PortID = portConfig.PortID;
                        }
                    }
                }
                else
                {
                    imagesResult.Add( imageFileType );
                }
            }
            if( portConfig != null )
            {
                imagesResult.Add( portConfig );
            }
            // The list is replaced rather than edited, so a reference to the old list still sees
            // the old order.
            resultModel.SoftwareImages = imagesResult;
        }

        public async Task<SoftwareImagesWithAprrovedJobID> GetSoftwareImagesFromDatabase( string sku )
        {
            try
            {
                var webService = await WebApiService.CreateWebApiService( "ReturnSoftwareImagesAsync", _logger );
                SoftwareImagesWithAprrovedJobID resultModel = await webService.ReturnSoftwareImagesAsync( UniqueId, sku, IsMutiCu );
                // ReArrangeSequence must run before AddPortConfigFiles. Otherwise the appended
                // PortConfig images would be treated as config entries and all but one dropped.
                // The result is the non-config images, then the one config image, then the
                // per-port images.
                ReArrangeSequence( resultModel );
                await AddPortConfigFiles( resultModel, _logger, _portService );
                _logger.LogInfo( $"SoftwareImageCacheService.GetSoftwareImagesFromDatabase: Sku: {sku}, ApproveID: {resultModel.ApprovedJobID}, Images Count: {resultModel.SoftwareImages.Count}" );
                return resultModel;
            }
            catch( Exception ex )
            {
                // A failure in the web calls or the rebuilding steps is logged with the SKU and
                // rethrown unchanged.
                _logger.LogError( "GetSoftwareImagesFromDatabase: sku=" + sku + ", Exception: " + ex.ToString() );
                throw;
            }
        }

        public static async Task AddPortConfigFiles ( SoftwareImagesWithAprrovedJobID resultModel, IDWLogger logger, ISerialEnginePortService portService )
        {
            // Get port configs and add to the result model image list.
            var webService = await WebApiService.CreateWebApiService( "GetPortConfigsAsync", logger );
            // Port configs are looked up by the approved job id from the first fetch, so
            // resultModel must already be filled. A null or empty reply leaves the image list as
            // it is.
            List<PortConfig> portConfigs = await webService.GetPortConfigsAsync( resultModel.ApprovedJobID );
            if( portConfigs != null && portConfigs.Count > 0 )
            {
                AddPortConfigsToSoftwareImages( ref resultModel, portConfigs, portService, logger );
            }
        }

        /// <summary>
        /// Appends one PortConfig image per port config, each holding one file per JobTypeConfig
        /// file name and sharing the main config's part number and master unique id.
        /// </summary>
        public static void AddPortConfigsToSoftwareImages(ref SoftwareImagesWithAprrovedJobID result, List<PortConfig> portConfigs, 
                                                   ISerialEnginePortService portService, IDWLogger logger)
        {
            // Read once before the loop and reused for every port image and file.
            string configFilePartNoRevision = result.GetConfigFilePartNumberWithRevision( out ulong masterUniqueId );
            foreach( var portConfig in portConfigs )
            {
                ulong portUniqueId = 0;
                try
                {
                    portUniqueId = portService.ReadPortConfigUniqueId( portConfig.PortID );
                }
                catch( Exception ex )
                {
                    // The exception is swallowed so one unreadable port does not abort the rest;
                    // portUniqueId stays 0.
                    logger.LogError( $"Read {portConfig.PortID}'s unique id failed: {ex}." );
                }

                // A zero id means the read failed or the port has none. Only this port is skipped;
                // later ports in the list are still added.
                if( portUniqueId == 0 )
                {
                    continue;
                }

                // FileVersion carries the port's JobType. The display name is the predefined
                // PortConfig name with the port id appended, so port 2 gets that name followed by
                // 2.
                SoftwareUpdateFileType portImageType = new SoftwareUpdateFileType
                {
                    ImageType = IMAGETYPES.PortConfig,
                    PortID = portConfig.PortID,
                    SAS = string.Empty,
                    FileVersion = portConfig.JobType,
                    DisplayName = $"{HardwareImagePredefined.PredefinedDisplayNames[IMAGETYPES.PortConfig]}{portConfig.PortID}",
                    Files = new List<ImageFile>()
                };
                // The port image mirrors the JobTypeConfig file names but is tied to this port's
                // unique id. Each entry starts with no binary, size 0 and not uploaded, and gets a
                // flash address looked up by file name.
                foreach( var filename in BuildUpgradeFilelistFromSKU.ImageFileNames[IMAGETYPES.JobTypeConfig] )
                {
                    ImageFile imageFile = new ImageFile
                    {
                        FileName = filename,
                        BinaryImage = null,
                        FileSize = 0,
                        PartNumberWithRevision = configFilePartNoRevision,
                        UniqueID = portUniqueId,
                        MasterUniqueID = masterUniqueId,
                        UploadedToDevice = false,
                        TriedUploadedCount = 0,
                        PortID = portConfig.PortID,
                        FileVersion = portConfig.JobType,
                        PortLogicalName = HardwareImagePredefined.PortConfigLogicalNames[portConfig.PortID]
                    };
                    imageFile.FlashAddress = HardwareImagePredefined.GetFlashAddress( filename );
                    portImageType.Files.Add( imageFile );
                }
                // Appended after everything already in the list, so port images follow the config
                // image that ReArrangeSequence placed last.
                result.SoftwareImages.Add( portImageType );
            }
        }
    }
}
