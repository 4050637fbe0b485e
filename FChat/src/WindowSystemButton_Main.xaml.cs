namespace FChat
{
    using System.Windows.Controls;

    /// <summary>
    /// The main window's minimise, maximise/restore and close buttons; MainWindow handles their
    /// clicks and swaps the EnlargeButton and EnnormalButton styles.
    /// </summary>
    public partial class WindowSystemButton_Main : UserControl
    {
        public WindowSystemButton_Main()
        {
            this.InitializeComponent();
        }
    }
}
