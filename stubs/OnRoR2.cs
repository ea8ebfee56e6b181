// Stand-in for the generated hook assembly: hooks on BodyCatalog.Init, the last added outermost.
namespace On.RoR2
{
    public static class BodyCatalog
    {
        public delegate void orig_Init();

        public delegate void hook_Init(orig_Init orig);

        public static event hook_Init Init;

        internal static void Run(orig_Init original)
        {
            var call = original;
            foreach (hook_Init hook in Init?.GetInvocationList() ?? new System.Delegate[0])
            {
                var inner = call;
                call = () => hook(inner);
            }
            call();
        }
    }
}
