/*
 * Declares an internal class whose only member is a private method with an empty body.
 */
namespace MesServerFunctions
{
    internal class Function1052
    {
        private void aa()
        {
        }
    }
}
