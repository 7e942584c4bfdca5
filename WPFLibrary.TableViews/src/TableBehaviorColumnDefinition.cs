namespace WPFLibrary.TableViews
{
    /// <summary>
    /// Base of behavior columns (signs such as arrows or a select mark). They get no header, sit
    /// outside the content area of a row and span both of its grid rows.
    /// </summary>
    public abstract class TableBehaviorColumnDefinition : TableColumnDefinition
    {
    }
}
