namespace Evritix.WidgetBuilder.Widgets
{
  using System;

  using Library;
  using Library.Protocol;

  /// <summary>
  /// Provides arguments for an event.
  /// </summary>
  public class SimpleButtonEventArgs : EventArgs
  {
    /// <summary>
    /// The button that raised the event, kept for the handler.
    /// </summary>
    private readonly SimpleButtonWidget widget;

    /// <summary>
    /// Initializes a new instance of the <see cref="SimpleButtonEventArgs"/> class.
    /// </summary>
    /// <param name="widget">
    /// The widget that fired the event.
    /// </param>
    internal SimpleButtonEventArgs(SimpleButtonWidget widget)
    {
      this.widget = widget;
    }

    /// <summary>
    /// Gets the button widget that fired the event.
    /// </summary>
    public SimpleButtonWidget SimpleButton
    {
      get { return this.widget; }
    }
  }
}
