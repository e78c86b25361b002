using System.ComponentModel;

namespace FeedbackCommon.ViewModels
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for the bindings.
    /// </summary>
    class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
