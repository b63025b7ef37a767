/*
 * A control holding a tickmark stamp and the command that applies it. Both are dependency
 * properties supplied by the host, and the constructor only loads the markup.
 */
using ObreLix.Models;
using QualeZo.Models;
using CommunityToolkit.Mvvm.Input;
using System.Windows;
using System.Windows.Controls;

namespace ObreLix.Views.Controls
{
    public partial class TickmarkButton : UserControl
    {
        public static readonly DependencyProperty StampProperty =
               DependencyProperty.Register("Stamp", typeof(TickmarkStampInfo), typeof(TickmarkButton));

        public TickmarkStampInfo Stamp
        {
            get { return (TickmarkStampInfo)GetValue(StampProperty); }
            set { SetValue(StampProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so it stays null until a host binds a command.
        /// </summary>
        public static readonly DependencyProperty ApplyTickmarkProperty =
              DependencyProperty.Register("ApplyTickmark", typeof(RelayCommand<TickmarkStampInfo>), typeof(TickmarkButton));

        public RelayCommand<TickmarkStampInfo> ApplyTickmark
        {
            get { return (RelayCommand<TickmarkStampInfo>)GetValue(ApplyTickmarkProperty); }
            set { SetValue(ApplyTickmarkProperty, value); }
        }
        public TickmarkButton()
        {
            InitializeComponent();
        }
    }
}
