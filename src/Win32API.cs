/*
 * An empty internal class that declares no members and holds no state.
 */
namespace K3ServiceToolControler
{
    class Win32API
    {
    }
}
