/*
 * Wraps one bindable value with change notification. Value is the setter for user edits and runs
 * the optional action after notifying. UpdateValue is for updates coming from elsewhere and raises
 * notifications for both names without running the action, which keeps device echoes from being
 * sent back.
 */
using System;
using System.ComponentModel;

namespace brataVia.Infrastructure
{
  public class ViewProperty<T> : IViewProperty, INotifyPropertyChanged
  {
    private readonly Action mAction;
    /// <summary>
    /// Captured on the creating thread; ExecuteAction runs the action on this dispatcher.
    /// </summary>
    private readonly System.Windows.Threading.Dispatcher mDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
    private T mValue;

    public ViewProperty()
    {
    }

    public ViewProperty(T value) : this(value, null)
    {
    }

    public ViewProperty(Action action)
    {
      mAction = action;
    }

    public ViewProperty(T value, Action action)
    {
      mValue = value;
      mAction = action;
    }

    /// <summary>
    /// An empty handler lets the setters raise the event without a null check.
    /// </summary>
    private PropertyChangedEventHandler mPropertyChange = (a, b) => { };

    public T Value
    {
      get { return mValue; }
      set
      {
        // Null and equal values are ignored, so setting the same value twice notifies and acts
        // only once.
        if (value == null) return;
        if (value.Equals(mValue)) return;

        mValue = value;
        mPropertyChange(this, new PropertyChangedEventArgs("Value"));

        if (mAction != null) ExecuteAction();
      }
    }

    public T UpdateValue
    {
      get { return mValue; }
      set
      {
        if (value == null) return;
        if (value.Equals(mValue)) return;

        mValue = value;
        mPropertyChange(this, new PropertyChangedEventArgs("Value"));

        mPropertyChange(this, new PropertyChangedEventArgs("UpdateValue"));
      }
    }

    public event PropertyChangedEventHandler PropertyChanged
    {
      add { mPropertyChange += value; }
      remove { mPropertyChange -= value; }
    }

    private void ExecuteAction()
    {
      var currentDispatcher = mDispatcher;
      if (currentDispatcher == System.Windows.Threading.Dispatcher.CurrentDispatcher)
      {
        mAction();
        return;
      }

      // From another thread the action runs synchronously at Send priority.
      currentDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() => mAction()));
    }

    public static implicit operator T(ViewProperty<T> val)
    {
      return val.mValue;
    }
  }
}
