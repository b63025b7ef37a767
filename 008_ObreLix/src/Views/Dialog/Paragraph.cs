/*
 * One text paragraph paired with the font weight it is shown in.
 */
using System.Windows;

namespace ObreLix.Views.Dialog
{
  public class Paragraph
  {
    public string Text { set; get; }
    public FontWeight Weight { set; get; }
  }
}
