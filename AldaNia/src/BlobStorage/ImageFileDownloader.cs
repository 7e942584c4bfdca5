using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using AldaNia.SeriLog;

namespace DistributorWave.HardwareInterface.BlobStorage
{
    /// <summary>
    /// Downloads one file from blob storage (the URL carries the SAS query) and keeps a copy on disk.
    /// </summary>
    public class ImageFileDownloader
    {
        private readonly string _url;
        private readonly string _saveTo;
        private readonly IDWLogger _logger;

        public ImageFileDownloader( string url, string saveTo, IDWLogger logger )
        {
            _url = url;
            _saveTo = saveTo;
            _logger = logger;
        }

        /// <summary>
        /// Downloads the file, writes it to the save-to path and returns its bytes; null when the
        /// server does not answer within timeout milliseconds, answers with an error, or the file
        /// cannot be saved (nothing is written then).
        /// </summary>
        public byte[] DownloadData( int timeout )
        {
            // The SAS query is a secret: only the address without it is logged.
            string address = _url.Split( '?' )[0];
            _logger.LogInfo( $"ImageFileDownloader.DownloadData: {address} to {_saveTo}, timeout {timeout} ms" );
            try
            {
                byte[] data;
                using( var client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan } )
                using( var timeoutSource = new CancellationTokenSource( timeout ) )
                using( var request = new HttpRequestMessage( HttpMethod.Get, _url ) )
                using( var response = client.Send( request, HttpCompletionOption.ResponseHeadersRead, timeoutSource.Token ) )
                {
                    response.EnsureSuccessStatusCode();
                    using( var body = response.Content.ReadAsStream() )
                    using( var memory = new MemoryStream() )
                    {
                        body.CopyTo( memory );
                        data = memory.ToArray();
                    }
                }

                File.WriteAllBytes( _saveTo, data );
                _logger.LogInfo( $"ImageFileDownloader.DownloadData: {address}, {data.Length} bytes" );
                return data;
            }
            catch( Exception ex )
            {
                _logger.LogError( $"ImageFileDownloader.DownloadData: {address} failed: {ex}" );
                return null;
            }
        }
    }
}
