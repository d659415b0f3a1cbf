using Avalonia.Controls;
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

    }
}
