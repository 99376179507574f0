// Stand-in for the outside HTTP services the program calls (VIS, the VIS job service, AutoReg,
// the assessment repository, PayValue, payment normalization, Remita): starts them on the
// --urls address (default http://127.0.0.1:5081).
namespace OutsideServices
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            OutsideServicesApp.Build(args).Run();
        }
    }
}
