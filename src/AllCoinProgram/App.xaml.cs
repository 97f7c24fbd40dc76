using System.Windows;

namespace AllCoinProgram
{
    public partial class App : Application
    {
    }
}
