namespace FTP.Controls
{
    /// <summary>
    /// The screen of the first launch (StartScreenViewModel).
    /// </summary>
    public partial class StartScreen
    {
        public StartScreen()
        {
            InitializeComponent();
        }
    }
}
