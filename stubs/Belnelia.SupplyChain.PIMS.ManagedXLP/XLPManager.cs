// Stand-in for Belnelia.SupplyChain.PIMS.ManagedXLP (the PIMS XLP matrix manager and its BML
// correlation library): only the members that 007 CSCDWrapper and 006 ABMLWrapper call.
// The XLP object is a block of unmanaged memory whose address is handed to the native SCD model
// (XNLPCrudeMdl.dll stand-in), which keeps the matrix it generates and writes it as text.
// No BML licence can be checked here, so InitializeBML reports the library as not licensed.
using System;
using System.Runtime.InteropServices;

namespace Belnelia.SupplyChain.PIMS.ManagedXLP
{
    public class XLPManager
    {
        private IntPtr ptr;
        private string appName;

        public XLPManager(string appName)
        {
            this.appName = appName;
            ptr = Marshal.AllocHGlobal(IntPtr.Size);
            Marshal.WriteIntPtr(ptr, IntPtr.Zero);
        }

        public IntPtr Ptr
        {
            get { return ptr; }
        }

        public void DestroyXLP()
        {
            if (ptr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(ptr);
                ptr = IntPtr.Zero;
            }
        }

        // The BML library needs a licence for the application name; none can be checked here.
        public bool InitializeBML(string licenseKey, string licenseFile)
        {
            return false;
        }

        public void UninitializeBML()
        {
        }

        public XLPBMLCorrelation MakeAddBMLCorrelationInstance(int corrIndex)
        {
            return new XLPBMLCorrelation(corrIndex);
        }
    }

    // One BML correlation: one property value in, its blending index out (plain: the value itself).
    public class XLPBMLCorrelation
    {
        private int corrIndex;
        private double[] inputs = new double[1];
        private double[] outputs = new double[1];

        public XLPBMLCorrelation(int corrIndex)
        {
            this.corrIndex = corrIndex;
        }

        public int GetBMLInputPropertyCount()
        {
            return inputs.Length;
        }

        public int GetBMLOutputPropertyCount()
        {
            return outputs.Length;
        }

        public int SetBMLInputProperties(int count, double[] values)
        {
            if (count != inputs.Length)
                return 1;
            Array.Copy(values, inputs, count);
            return 0;
        }

        public int BMLCalculate()
        {
            outputs[0] = inputs[0];
            return 0;
        }

        public double[] GetBMLOutputPropertyValues(int count)
        {
            double[] values = new double[count];
            Array.Copy(outputs, values, Math.Min(count, outputs.Length));
            return values;
        }
    }
}
