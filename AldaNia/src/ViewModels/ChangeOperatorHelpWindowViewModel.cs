/*
 * Empty Prism view model that adds no properties, commands or state to BindableBase.
 */
using Prism.Mvvm;

namespace AldaNia.ViewModels
{
    public class ChangeOperatorHelpWindowViewModel : BindableBase
    {
        public ChangeOperatorHelpWindowViewModel()
        {
        }
    }
}
