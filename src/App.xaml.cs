using System.Windows;

namespace DataTrek
{
    public partial class App : Application
    {
    }
}
