/*
 * Declares the shell type, whose layout is loaded from its XAML markup.
 */
namespace veldeTia.NewClient;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();
    }
}
