/*
 * Fetches firmware and configuration images, either into memory or into a folder. JobTypeConfig
 * and PortConfig images are routed by type and then by file name to one of four config-server URL
 * schemes, each fetched through GetConfig. Every other image type is fetched from cloud storage
 * through ImageFileDownloader, using a URL built from version, file name and a download key. Each
 * path fills BinaryImage and FileSize on the image it is given, and config paths also set
 * Downloaded. The async methods only run the matching synchronous method on a background task, and
 * the base URLs are read once from the app config.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using DistributorWave.HardwareInterface.BlobStorage;
using DistributorWave.Model;
using AldaNia.Model;
using AldaNia.SeriLog;
using static AldaNia.Model.AppConfig;

namespace AldaNia.Service
{
    public class SoftwareImagesDownloadService
    {
        private readonly IDWLogger _logger;

        public SoftwareImagesDownloadService( IDWLogger logger )
        {
            _logger = logger;
        }

        /// <summary>
        /// Runs DownloadImageToMemory on a task-pool task; any exception it throws surfaces when
        /// the returned task is awaited.
        /// </summary>
        public async Task DownloadImageToMemoryAsync( DordefenEmbeddedImage image )
        {
            await Task.Factory.StartNew(() =>
             {
                 DownloadImageToMemory( image );
             } );
        }

        public void DownloadImageToMemory( DordefenEmbeddedImage image )
        {
            _logger.LogInfo( $"DownloadImageSync: {image.ImageType}, {image.FileVersion}" );
            // Any type other than the two config kinds, including unexpected ones, takes the blob
            // storage path.
            if( image.ImageType == IMAGETYPES.JobTypeConfig || image.ImageType == IMAGETYPES.PortConfig )
            {
                DownloadConfigImageSync( image );
            }
            else
            {
                // The bool result is ignored here because DownloadBlobImageSync reports failure by
                // throwing.
                DownloadBlobImageSync( image );
            }
        }

        public async Task DownloadImageToFileAsync( DordefenEmbeddedImage image, string folderToSaveTo )
        {
            await Task.Factory.StartNew(() =>
            {
                DownloadImageToFile( image, folderToSaveTo );
            } );
        }

        /// <summary>
        /// Same routing as DownloadImageToMemory, but the bytes are also saved under
        /// folderToSaveTo; BinaryImage is still filled on the image.
        /// </summary>
        public void DownloadImageToFile( DordefenEmbeddedImage image, string folderToSaveTo )
        {
            _logger.LogInfo( $"DownloadImageSync: {image.ImageType}, {image.FileVersion}" );

            // The blob path reports failure through its return value, which is turned into an
            // exception here. The config paths throw on their own once GetConfig gives up.
            if( image.ImageType == IMAGETYPES.JobTypeConfig || image.ImageType == IMAGETYPES.PortConfig )
            {
                DownloadConfigImageSyncToFile( image, folderToSaveTo );
            }
            else if( !DownloadBlobImageToFileSync( image, folderToSaveTo ) )
            {
                throw new Exception( $"Image: {image.FileVersion} file: {image.FileName} download failure" );
            }
        }

        /// <summary>
        /// Dispatches on image type only; the caller has already limited it to the two config
        /// types.
        /// </summary>
        private void DownloadConfigImageSync( DordefenEmbeddedImage image )
        {
            if( image.ImageType == IMAGETYPES.JobTypeConfig )
            {
                DownloadMainConfigFile( image );
            }
            else if( image.ImageType == IMAGETYPES.PortConfig )
            {
                DownLoadPortConfig( image );
            }
        }

        /// <summary>
        /// Mirror of DownloadConfigImageSync for the to-file path; any other image type falls
        /// through without action.
        /// </summary>
        private void DownloadConfigImageSyncToFile( DordefenEmbeddedImage image, string folderToSaveTo )
        {
            if( image.ImageType == IMAGETYPES.JobTypeConfig )
            {
                DownloadMainConfigToFile( image, folderToSaveTo );
            }
            else if( image.ImageType == IMAGETYPES.PortConfig )
            {
                DownLoadPortConfigToFile( image, folderToSaveTo );
            }
        }

        private void DownLoadPortConfig( DordefenEmbeddedImage image )
        {
            _logger.LogInfo( $"DownLoadPortConfig: imageType.ImageType={image.ImageType}, file.FileName={image.FileName}, file.FileSize={image.FileSize}, file.FlashAddress={image.FlashAddress}, {image.UniqueID}, file.PartNumberWithRevision={image.PartNumberWithRevision}" );

            // Only the two known config file names are handled. Any other name leaves the image
            // untouched, with nothing logged or thrown.
            if( image.FileName == DordefenImageFiles.NUSCFG )
            {
                DownloadPortConfigueSecureImage( image );
            }
            else if( image.FileName == DordefenImageFiles.NUUCFG )
            {
                DownloadPortConfigueUnsecureImage( image );
            }
        }

        private void DownLoadPortConfigToFile( DordefenEmbeddedImage image, string folderToSaveTo )
        {
            _logger.LogInfo( $"DownLoadPortConfigToFile: imageType.ImageType={image.ImageType}, file.FileName={image.FileName}, file.FileSize={image.FileSize}, file.FlashAddress={image.FlashAddress}, {image.UniqueID}, file.PartNumberWithRevision={image.PartNumberWithRevision}" );

            if( image.FileName == DordefenImageFiles.NUSCFG )
            {
                DownloadPortConfigueSecureImageToFile( image, folderToSaveTo );
            }
            else if( image.FileName == DordefenImageFiles.NUUCFG )
            {
                DownloadPortConfigueUnsecureImageToFile( image, folderToSaveTo );
            }
        }

        private void DownloadMainConfigFile( DordefenEmbeddedImage image )
        {
            _logger.LogInfo( $"DownloadMainConfigFile: {image.FileName}, {image.FileSize}, {image.FlashAddress}, {image.UniqueID}, {image.PartNumberWithRevision}" );
            // Same file-name switch as DownLoadPortConfig. Here the secure file is fetched by the
            // device's unique id and the unsecure one by part number alone.
            if( image.FileName == DordefenImageFiles.NUSCFG )
            {
                DownloadSecureConfigueImage( image );
            }
            else if( image.FileName == DordefenImageFiles.NUUCFG )
            {
                DownloadUnsecureConfigueImage( image );
            }
        }

        private void DownloadMainConfigToFile( DordefenEmbeddedImage image, string folderToSaveTo )
        {
            _logger.LogInfo( $"DownloadMainConfigFile: {image.FileName}, {image.FileSize}, {image.FlashAddress}, {image.UniqueID}, {image.PartNumberWithRevision}" );
            if( image.FileName == DordefenImageFiles.NUSCFG )
            {
                DownloadSecureConfigueImageToFile( image, folderToSaveTo );
            }
            else if( image.FileName == DordefenImageFiles.NUUCFG )
            {
                DownloadUnsecureConfigueImageToFile( image, folderToSaveTo );
            }
        }

        private bool DownloadBlobImageSync( DordefenEmbeddedImage image )
        {
            bool isDownload = false;
            // The download key is read on every call rather than cached.
            string downloadKey = ReadDownloadSAS();
            var sb = new StringBuilder();
            // The URL is CloudBaseUrl, FileVersion, '/', FileName, then the key with no separator
            // added. For example, base B, version 1.2, file a.bin and key K give B1.2/a.binK.
            sb.Append( CloudBaseUrl );
            sb.Append( image.FileVersion );
            sb.Append( '/' );
            sb.Append( image.FileName );
            sb.Append( downloadKey );
            // This path is under the current working directory and is unrelated to the folder used
            // by the to-file methods.
            string saveToFileName = Directory.GetCurrentDirectory() + "/" + image.FileName;

            var fileDownloader = new ImageFileDownloader( sb.ToString(), saveToFileName, _logger );
            image.BinaryImage = fileDownloader.DownloadData( 2000 );
            // In memory, a null or zero-length result counts as failure and is logged and thrown,
            // so this method never returns false.
            if( image.BinaryImage != null && image.BinaryImage.Length > 0)
            {
                image.FileSize = ( uint ) image.BinaryImage.Length;
                isDownload = true;
            }
            else
            {
                image.FileSize = 0;
                string msg = $"Image: {image.FileVersion} file: {image.FileName} download failure";
                _logger.LogError( msg );
                throw new Exception( msg );
            }

            _logger.LogInfo( $"DownloadConfigImagesSync: {image.FileName}, {image.FileSize}, {image.FlashAddress}, {image.UniqueID}, {image.PartNumberWithRevision}" );
            return isDownload;
        }

        /// <summary>
        /// Download firmware files from server.
        /// </summary>
        /// <param name="folderToSaveTo">The folder downloaded firmware binray file will be saved to.</param>
        private bool DownloadBlobImageToFileSync( DordefenEmbeddedImage image, string folderToSaveTo )
        {
            bool isDownload = false;
            string downloadKey = ReadDownloadSAS();
            var sb = new StringBuilder();
            sb.Append( CloudBaseUrl );
            sb.Append( image.FileVersion );
            sb.Append( '/' );
            sb.Append( image.FileName );
            sb.Append( downloadKey );
            
            // The folder gets a trailing backslash so the file name can be appended directly:
            // C:\out plus a.bin gives C:\out\a.bin.
            var saveToFileName = MakeAFullFolder( folderToSaveTo );
            saveToFileName += image.FileName;

            var fileDownloader = new ImageFileDownloader( sb.ToString(), saveToFileName, _logger );
            image.BinaryImage = fileDownloader.DownloadData( 2000 );
            // Unlike the in-memory path, an empty array counts as downloaded here; null returns
            // false, which DownloadImageToFile reports by throwing.
            if( image.BinaryImage != null )
            {
                image.FileSize = ( uint ) image.BinaryImage.Length;
                isDownload = true;
            }
            else
            {
                // FileSize is cleared so it matches the missing binary.
                image.FileSize = 0;
                isDownload = false;
            }

            _logger.LogInfo( $"DownloadConfigImagesSync: {image.FileName}, {image.FileSize}, {image.FlashAddress}, {image.UniqueID}, {image.PartNumberWithRevision}" );
            return isDownload;
        }

        /// <summary>
        /// Appends a backslash unless the path already ends in one: C:\out becomes C:\out\, and
        /// C:\out\ is kept. A forward slash is not recognized, so C:/out/ becomes C:/out/\. For an
        /// empty string LastIndexOf returns -1, which equals Length - 1, so the result stays empty.
        /// A null argument throws NullReferenceException.
        /// </summary>
        private static string MakeAFullFolder( string folderToSaveTo )
        {
            string saveTofolder = folderToSaveTo;
            var idx = saveTofolder.LastIndexOf( '\\' );
            if( ( saveTofolder.Length - 1 ) != idx )
            {
                saveTofolder += "\\";
            }

            return saveTofolder;
        }

        /// <summary>
        /// The unsecure main config URL is BaseUnsecureConfigImageUrl followed directly by the part
        /// number, so it does not depend on the device's unique id.
        /// </summary>
        public void DownloadUnsecureConfigueImage( DordefenEmbeddedImage file )
        {
            _logger.LogInfo( $"DownloadUnsecureConfiguImage starting for {file.UniqueID}, {file.PartNumberWithRevision}, Start time: {DateTime.Now}" );

            var url = BaseUnsecureConfigImageUrl + file.PartNumberWithRevision;
            _logger.LogInfo( "url: " + url );

            try
            {
                // GetConfig retries internally and throws after five failed attempts. On success
                // it returns a non-null array, which may be empty.
                file.BinaryImage = GetConfig( url, _logger );

                if( file.BinaryImage != null )
                {
                    file.FileSize = ( uint ) file.BinaryImage.Length;
                }

                // Downloaded is set as soon as GetConfig returns, even for an empty body; an
                // exception leaves it as it was.
                file.Downloaded = true;

                _logger.LogInfo( $"DownloadUnsecureConfiguImage: {file.FileName}, {file.FileSize}, {file.FlashAddress}, {file.UniqueID}, {file.PartNumberWithRevision}" );
            }
            catch( Exception ex )
            {
                // Logged and rethrown, so the end-time log below runs only on success.
                _logger.LogError( $"Exception: DownloadUnsecureConfiguImage {file.FileName} {file.PartNumberWithRevision} {ex.ToString()}, End time: {DateTime.Now}" );
                throw;
            }

            _logger.LogInfo( $"DownloadUnsecureConfiguImage starting for {file.UniqueID}, {file.PartNumberWithRevision}, End time: {DateTime.Now}" );
        }

        public void DownloadUnsecureConfigueImageToFile( DordefenEmbeddedImage file, string folderToSaveTo )
        {
            _logger.LogInfo( $"DownloadUnsecureConfiguImage starting for {file.UniqueID}, {file.PartNumberWithRevision}, Start time: {DateTime.Now}" );

            var url = BaseUnsecureConfigImageUrl + file.PartNumberWithRevision;
            _logger.LogInfo( "url: " + url );

            // The target path is built outside the try, so a bad folder argument such as null
            // throws before any network call and is not logged by the catch below.
            var folderName = MakeAFullFolder( folderToSaveTo );
            folderName += file.FileName;
            try
            {
                file.BinaryImage = GetConfig( url, _logger );

                if( file.BinaryImage != null )
                {
                    file.FileSize = ( uint ) file.BinaryImage.Length;
                }

                // The file is written before Downloaded is set, so a write failure leaves
                // Downloaded unchanged and goes through the catch below.
                WriteToBinaryFile( folderName, file.BinaryImage );
                file.Downloaded = true;
                _logger.LogInfo( $"DownloadUnsecureConfiguImage: {file.FileName}, {file.FileSize}, {file.FlashAddress}, {file.UniqueID}, {file.PartNumberWithRevision}" );
            }
            catch( Exception ex )
            {
                _logger.LogError( $"Exception: DownloadUnsecureConfiguImage {file.FileName} {file.PartNumberWithRevision} {ex.ToString()}, End time: {DateTime.Now}" );
                throw;
            }
            _logger.LogInfo( $"DownloadUnsecureConfiguImage starting for {file.UniqueID}, {file.PartNumberWithRevision}, End time: {DateTime.Now}" );
        }

        public void DownloadSecureConfigueImage( DordefenEmbeddedImage file )
        {
            _logger.LogInfo( $"DownloadSecureConfiguImage starting for {file.UniqueID}, {file.PartNumberWithRevision}, Start time: {DateTime.Now}" );

            // The secure main config is addressed per device. The unique id is formatted as 16
            // upper-case hex digits with leading zeros, so 255 becomes 00000000000000FF, followed
            // by '/' and the part number.
            var url = BaseSecureConfigImageUrl + file.UniqueID.ToString( "X16" ) + "/" + file.PartNumberWithRevision;
            _logger.LogInfo( "url: " + url );
            try
            {
                file.BinaryImage = GetConfig( url, _logger );

                if( file.BinaryImage != null )
                {
                    file.FileSize = ( uint ) file.BinaryImage.Length;
                }

                file.Downloaded = true;

                _logger.LogInfo( $"DownloadSecureConfiguImage: {file.FileName}, {file.FileSize}, {file.FlashAddress}, {file.UniqueID}, {file.PartNumberWithRevision}" );
            }
            catch( Exception ex )
            {
                _logger.LogError( $"Exception: DownloadSecureConfiguImage {file.FileName} {file.PartNumberWithRevision} {ex.ToString()}, End time: {DateTime.Now}" );
                throw;
            }

            _logger.LogInfo( $"DownloadSecureConfiguImage starting for {file.UniqueID}, {file.PartNumberWithRevision}, End time: {DateTime.Now}" );
        }

        public void DownloadSecureConfigueImageToFile( DordefenEmbeddedImage file, string folderToSaveTo )
        {
            _logger.LogInfo( $"DownloadSecureConfiguImage starting for {file.UniqueID}, {file.PartNumberWithRevision}, Start time: {DateTime.Now}" );

            // Same per-device URL as DownloadSecureConfigueImage; only the file write differs.
            var url = BaseSecureConfigImageUrl + file.UniqueID.ToString( "X16" ) + "/" + file.PartNumberWithRevision;
            _logger.LogInfo( "url: " + url );

            var folderName = MakeAFullFolder( folderToSaveTo );
            folderName += file.FileName;
            try
            {
                file.BinaryImage = GetConfig( url, _logger );

                if( file.BinaryImage != null )
                {
                    file.FileSize = ( uint ) file.BinaryImage.Length;
                }

                WriteToBinaryFile( folderName, file.BinaryImage );
                file.Downloaded = true;

                _logger.LogInfo( $"DownloadSecureConfiguImage: {file.FileName}, {file.FileSize}, {file.FlashAddress}, {file.UniqueID}, {file.PartNumberWithRevision}" );
            }
            catch( Exception ex )
            {
                _logger.LogError( $"Exception: DownloadSecureConfiguImage {file.FileName} {file.PartNumberWithRevision} {ex.ToString()}, End time: {DateTime.Now}" );
                throw;
            }

            _logger.LogInfo( $"DownloadSecureConfiguImage starting for {file.UniqueID}, {file.PartNumberWithRevision}, End time: {DateTime.Now}" );
        }

        public void DownloadPortConfigueSecureImage( DordefenEmbeddedImage file )
        {
            _logger.LogInfo( $"DownloadSecureConfiguImage starting for {file.UniqueID}, {file.PartNumberWithRevision}, Start time: {DateTime.Now}" );

            // The port secure URL joins the master unique id, part number, FileVersion and the
            // port's own unique id, with both ids as 16-digit hex. For example, master 1, part P,
            // version V and port id 2 give 0000000000000001/P/V/0000000000000002 after the base.
            var url = BaseSecureConfigImageUrl + file.MasterUniqueID.ToString( "X16" ) + "/" + file.PartNumberWithRevision + "/" + file.FileVersion + "/" + file.UniqueID.ToString( "X16" );
            _logger.LogInfo( "url: " + url );
            try
            {
                file.BinaryImage = GetConfig( url, _logger );

                if( file.BinaryImage != null )
                {
                    file.FileSize = ( uint ) file.BinaryImage.Length;
                }

                file.Downloaded = true;

                _logger.LogInfo( $"DownloadSecureConfiguImage: {file.FileName}, {file.FileSize}, {file.FlashAddress}, {file.UniqueID}, {file.PartNumberWithRevision}" );
            }
            catch( Exception ex )
            {
                _logger.LogError( $"Exception: DownloadSecureConfiguImage {file.FileName} {file.PartNumberWithRevision} {ex.ToString()}, End time: {DateTime.Now}" );
                throw;
            }

            _logger.LogInfo( $"DownloadSecureConfiguImage starting for {file.UniqueID}, {file.PartNumberWithRevision}, End time: {DateTime.Now}" );
        }

        public void DownloadPortConfigueSecureImageToFile( DordefenEmbeddedImage file, string folderToSaveTo )
        {
            _logger.LogInfo( $"DownloadSecureConfiguImage starting for {file.UniqueID}, {file.PartNumberWithRevision}, Start time: {DateTime.Now}" );

            var url = BaseSecureConfigImageUrl + file.MasterUniqueID.ToString( "X16" ) + "/" + file.PartNumberWithRevision + "/" + file.FileVersion + "/" + file.UniqueID.ToString( "X16" );
            _logger.LogInfo( "url: " + url );
            try
            {
                file.BinaryImage = GetConfig( url, _logger );

                if( file.BinaryImage != null )
                {
                    file.FileSize = ( uint ) file.BinaryImage.Length;
                }

                // Unlike the main-config file methods, the path is built inside the try, so a bad
                // folder argument is logged and rethrown like a download failure.
                WriteToBinaryFile( MakeAFullFolder( folderToSaveTo ) + file.FileName, file.BinaryImage );
                file.Downloaded = true;

                _logger.LogInfo( $"DownloadSecureConfiguImage: {file.FileName}, {file.FileSize}, {file.FlashAddress}, {file.UniqueID}, {file.PartNumberWithRevision}" );
            }
            catch( Exception ex )
            {
                _logger.LogError( $"Exception: DownloadSecureConfiguImage {file.FileName} {file.PartNumberWithRevision} {ex.ToString()}, End time: {DateTime.Now}" );
                throw;
            }

            _logger.LogInfo( $"DownloadSecureConfiguImage starting for {file.UniqueID}, {file.PartNumberWithRevision}, End time: {DateTime.Now}" );
        }

        public void DownloadPortConfigueUnsecureImage( DordefenEmbeddedImage file )
        {
            _logger.LogInfo( $"DownloadUnsecureConfiguImage starting for {file.UniqueID}, {file.PartNumberWithRevision}, Start Time: {DateTime.Now}" );
            // The unsecure port URL is the part number, '/' and FileVersion, with no unique id.
            // Every port with the same part number and version gets the same file.
            var url = BaseUnsecurePortConfigImageUrl + file.PartNumberWithRevision + "/" + file.FileVersion;
            _logger.LogInfo( "download url: " + url + ", " );
            try
            {
                file.BinaryImage = GetConfig( url, _logger );

                if( file.BinaryImage != null )
                {
                    file.FileSize = ( uint ) file.BinaryImage.Length;
                }

                file.Downloaded = true;

                _logger.LogInfo( $"DownloadUnsecureConfiguImage: {file.FileName}, {file.FileSize}, {file.FlashAddress}, {file.UniqueID}, {file.PartNumberWithRevision}" );
            }
            catch( Exception ex )
            {
                _logger.LogError( $"Exception: DownloadUnsecureConfiguImage {file.FileName} {file.PartNumberWithRevision} {ex.ToString()}, End Time: {DateTime.Now}" );
                throw;
            }

            _logger.LogInfo( $"DownloadUnsecureConfiguImage starting for {file.UniqueID}, {file.PartNumberWithRevision}, End Time: {DateTime.Now}" );
        }

        public void DownloadPortConfigueUnsecureImageToFile( DordefenEmbeddedImage file, string folderToSaveTo )
        {
            _logger.LogInfo( $"DownloadUnsecureConfiguImage starting for {file.UniqueID}, {file.PartNumberWithRevision}, Start Time: {DateTime.Now}" );
            var url = BaseUnsecurePortConfigImageUrl + file.PartNumberWithRevision + "/" + file.FileVersion;
            _logger.LogInfo( "download url: " + url + ", " );
            try
            {
                file.BinaryImage = GetConfig( url, _logger );

                if( file.BinaryImage != null )
                {
                    file.FileSize = ( uint ) file.BinaryImage.Length;
                }

                WriteToBinaryFile( MakeAFullFolder( folderToSaveTo ) + file.FileName, file.BinaryImage );
                file.Downloaded = true;

                _logger.LogInfo( $"DownloadUnsecureConfiguImage: {file.FileName}, {file.FileSize}, {file.FlashAddress}, {file.UniqueID}, {file.PartNumberWithRevision}" );
            }
            catch( Exception ex )
            {
                _logger.LogError( $"Exception: DownloadUnsecureConfiguImage {file.FileName} {file.PartNumberWithRevision} {ex.ToString()}, End Time: {DateTime.Now}" );
                throw;
            }
            _logger.LogInfo( $"DownloadUnsecureConfiguImage starting for {file.UniqueID}, {file.PartNumberWithRevision}, End Time: {DateTime.Now}" );
        }

        #region Static methods
        /// <summary>
        /// FileMode.Create creates or truncates the file, and the bytes are written raw with no
        /// length prefix. A null array makes Write throw after the file has already been created
        /// empty.
        /// </summary>
        public static void WriteToBinaryFile( string fullFilePath, byte[] content )
        {
            using( BinaryWriter writer = new BinaryWriter( File.Open( fullFilePath, FileMode.Create ) ) )
            {
                writer.Write( content );
                writer.Close();
            }
        }

        /// <summary>
        /// Blocking HTTP GET with retry. Each attempt waits up to 10 seconds for a response and
        /// reads the whole body, and any exception counts as a failed attempt.
        /// </summary>
        public static byte[] GetConfig( string url, IDWLogger logger )
        {
            logger.LogInfo( "Calling GetConfig(" + url + ") to get config file from the Config Server" );

            var binary = new byte[0];

            int retryTimes = 0;
            const int maxRetry = 5;

            bool retVal = false;
            // At most five attempts. retryTimes counts failures only, so an unsuccessful exit
            // always leaves it at 5.
            while( !retVal && retryTimes < maxRetry )
            {
                try
                {
                    // This setting is process-wide and applies to later requests made elsewhere in
                    // the process, not just this one.
                    ServicePointManager.SecurityProtocol =
                           SecurityProtocolType.Tls12;

                    WebRequest request = WebRequest.Create( url );
                    request.Method = "get";
                    request.Timeout = 10000;
                    // GetResponse throws WebException for error status codes, so a 404 or 500 is
                    // retried like a network failure.
                    HttpWebResponse response = ( HttpWebResponse ) request.GetResponse();
                    logger.LogInfo( $"GetConfig Response Status={response.StatusCode}, Len={response.ContentLength}" );
                    Stream receiveStream = response.GetResponseStream();
                    // Reads the body to its end, so a reply without a length header (chunked) is
                    // read whole as well.
                    using( var memory = new MemoryStream() )
                    {
                        receiveStream.CopyTo( memory );
                        binary = memory.ToArray();
                    }
                    receiveStream.Close();
                    response.Close();

                    retVal = true;
                    logger.LogInfo( $"GetConfig succedded after trying {retryTimes + 1} times" );
                }
                catch( Exception ex )
                {
                    retryTimes++;
                    logger.LogError( $"GetConfig: trying the {retryTimes + 1} times and get error: {ex}" );
                }
            }

            // After five failed attempts the caller gets one generic exception; the individual
            // errors are only in the log.
            if( retryTimes == maxRetry && !retVal )
            {
                logger.LogError( $"GetConfig: tried {retryTimes} times and still could not download the configure file." );
                throw new Exception(
                    "There could be a problem with the NetworkConfig.xml file. If the problem still persists after fixing the xml file, please check the network connection." );
            }

            // Empty if the server sent an empty body; never null.
            return binary;
        }

        #endregion

        /// <summary>
        /// Read once, when the class is first used. Each value is joined to the following URL
        /// segment with no separator added.
        /// </summary>
        public static string CloudBaseUrl = ReadAppConfig( CLOUDBASEURL );
        public static string BaseSecureConfigImageUrl = ReadAppConfig( BASESECURECONFIGIMAGEURL );
        public static string BaseUnsecureConfigImageUrl = ReadAppConfig( BASEUNSECURECONFIGIMAGEURL );
        public static string BaseUnsecurePortConfigImageUrl = ReadAppConfig( BASEUNSECUREPORTCONFIGIMAGEURL );
    }
}
