using System;
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using ConnectionSettings.Infrastructure.Adapters;


namespace ConnectionSettings.Infrastructure.Details.Views
{
    public partial class EditorView : UserControl
    {

        public EditorView()
        {
            InitializeComponent();
            this.WhenOpened(WindowCenterPosition);
        }

        /// <summary>
        /// Shows the presenter's notifications at the top centre of the window that holds this view.
        /// </summary>
        private IDisposable WindowCenterPosition()
        {
            var notificationManager = new WindowNotificationManager(TopLevel.GetTopLevel(this))
            {
                Position = NotificationPosition.TopCenter
            };
            return ((EditorPresenter)DataContext!).NotifyMessage.Register(notificationManager.Show);
        }

    }
}
