// Stands in for the controller's field log (Ixvera.IFace.Flogi): entries go to standard output.
using System;

namespace Ixvera.IFace.Flogi
{
    public interface IFlog
    {
        void LogScalableRipChangeOfConfiguration(string text);
    }

    public static class FlogConnector
    {
        public static IFlog Connect() => new Flog();

        private class Flog : IFlog
        {
            public void LogScalableRipChangeOfConfiguration(string text)
            {
                Console.WriteLine("FLOG ScalableRipChangeOfConfiguration: " + text);
            }
        }
    }
}
