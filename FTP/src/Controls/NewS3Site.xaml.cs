/*
 * Code-behind for a site-entry control whose constructor only loads its XAML layout and holds no
 * logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Security.Cryptography;
using FTP.ViewModel;
    
namespace FTP.Controls
{
    public partial class NewS3Site : UserControl
    {
        public NewS3Site()
        {
            InitializeComponent();
        }
    }
}
