/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
namespace solmevel
{
    public class ws_taltavio_procs
    {
        public ws_taltavio_procs() { }
    }
}
