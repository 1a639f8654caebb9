// ErrorHandler.cs imports this WPF namespace without using it; without WPF it must still exist.
namespace System.Windows.Threading
{
}
