/*
 * Base class that gives view models change notification: subclasses call NotifyPropertyChanged
 * with a property name to raise PropertyChanged for bound views.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ServiceModel;
using Microsoft.Phone.Controls;

namespace zaltania.MusicController
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String propertyName)
        {
            // Copied to a local so the null check and the call see the same delegate.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this,new PropertyChangedEventArgs(propertyName));
            }

        }
        #endregion

    }
}
