/*
 * A progress dialog whose MessageText and Progress properties raise PropertyChanged through
 * SetProperty, so XAML bindings refresh the message and the progress value whenever either one is
 * assigned.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ReleaseTools
{
  /// <summary>
  /// Interaction logic for ProgressWindow.xaml
  /// </summary>
  public partial class ProgressWindow : Window, INotifyPropertyChanged
  {
    public ProgressWindow()
    {
      InitializeComponent();
    }

    public string MessageText
    {
      get
      {
        return m_text;
      }
      set
      {
        SetProperty(ref m_text, value);
      }
    }
    private string m_text;

    public double Progress
    {
      get
      {
        return m_progress;
      }
      set
      {
        SetProperty(ref m_progress, value);
      }
    }
    private double m_progress;

    #region INotifyPropertyChanged Implementation

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propName));
      }
    }

    /// <summary>
    /// Stores the value and raises PropertyChanged only when it differs under the default equality
    /// comparer, so assigning the same value again raises no event. CallerMemberName fills propName
    /// with the name of the calling property, such as Progress.
    /// </summary>
    protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string propName = null)
    {
      if (!EqualityComparer<T>.Default.Equals(field, value))
      {
        field = value;
        if (PropertyChanged != null)
        {
          PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
      }
    }
    #endregion //INotifyPropertyChanged Implementation
  }
}
