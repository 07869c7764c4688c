using System.Collections.Generic;
using System.IO;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /// <summary>
        /// Component list of the case manager.
        /// </summary>
        public IAfamComponentList ComponentList
        {
            get { return _compTable; }
        }

        /// <summary>
        /// Property list of the case manager.
        /// </summary>
        public IAfamPropertyList GlobalPropList
        {
            get { return _propTable; }
        }

        /// <summary>
        /// Unit table of the case manager.
        /// </summary>
        public IAfamUnitTable AfamUnitTable
        {
            get { return _unitTable; }
        }

        /// <summary>
        /// Values calculated by the last shifting step, read by the solver problems.
        /// </summary>
        public List<double> CalculatedValues { get; set; } = new List<double>();

        /// <summary>
        /// Handle of the viscosity/density handler of AFAMPropCalculator.dll, -1 when none is made.
        /// </summary>
        public int ViscosityHandler { get; set; }

        /// <summary>
        /// Puts the Open Solvers folder (aos_nl2sol.dll) on the PATH, found like RefAssembly: the first AOS folder
        /// upward from this assembly.
        /// </summary>
        private void AddAosPath()
        {
            string dir = Path.GetDirectoryName(this.GetType().Assembly.Location);
            while (dir != null && !Directory.Exists(dir + @"\AOS"))
            {
                DirectoryInfo p = Directory.GetParent(dir);
                if (p == null)
                    dir = null;
                else
                    dir = p.FullName;
            }
            if (dir != null)
                System.Environment.SetEnvironmentVariable("PATH", dir + @"\AOS" + Path.PathSeparator + System.Environment.GetEnvironmentVariable("PATH"));
        }
    }
}
