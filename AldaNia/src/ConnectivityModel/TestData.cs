/*
 * Plain data holders: TestData pairs an item with a description, and TestItem pairs an item name
 * with a URL and an integer status.
 */
namespace AldaNia.ConnectivityModel
{
    public class TestData
    {
        public string Item { get; set; }
        public string Description { get; set; }
        public TestData() : base()
        {
        }
        public TestData(string item, string value, string result)
        {
            this.Item = item;
            this.Description = value;
        }
    }
    public class TestItem
    {
        public string ItemName { get; set; }
        public string Url { get; set; }
        public int Status { get; set; }
    }
}
