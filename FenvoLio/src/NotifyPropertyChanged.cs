/*
 * Base for objects that raise PropertyChanged with a given property name for data-bound listeners.
 */
using System.ComponentModel;

namespace FenvoLio
{
	/// <summary>
	/// Base Class that implements INotifyPropertyChanged, making it easy for properties to notify listeners (i.e. XAML)
	/// Refer to http://msdn.microsoft.com/en-us/library/ms743695.aspx
	/// </summary>
	public class NotifyPropertyChanged : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string pPropertyName)
		{
			// The delegate is copied first, so a listener removed after the null check cannot turn
			// the call into a null call.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				var e = new PropertyChangedEventArgs(pPropertyName);
				handler(this, e);
			}
		}
	}
}
