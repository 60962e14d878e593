/*
 * Single-method contract for closing the app, taking no arguments and returning nothing.
 */
namespace TeltaVia.Services.Lifecycle
{
    public interface ICloseApp
    {
        void Execute();
    }
}
