namespace AldaNia.ViewModels
{
    using Prism.Mvvm;

    /// <summary>
    /// The APNHelpWindowViewModel class.
    /// </summary>
    public class APNHelpWindowViewModel : BindableBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="APNHelpWindowViewModel"/> class.
        /// </summary>
        public APNHelpWindowViewModel()
        {
        }
    }
}
