/*
 * Holds one process-wide Autofac container, null until something assigns it.
 */
using Autofac;
namespace TeltaVia
{
    public static class IoC
    {
        public static IContainer Container { get; set; }
    }
}
