/*
 * Plain data holder naming a source path, a destination path and a removal flag.
 */
namespace AldaNia.Model
{
    public class TransferFile
    {
        public string SourceFilePath { get; set; }
        public string DestinationFilePath { get; set; }
        public bool Remove { get; set; }
    }
}
