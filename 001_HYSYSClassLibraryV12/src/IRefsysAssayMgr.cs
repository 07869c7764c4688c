/*
 * Declares string-returning queries for fluid packages and their component lists, creation of a
 * default package, and the component and fluid-package change kinds.
 */
namespace BelneLia.TorroRex.HysysHostWrapper
{
    public interface IRefsysAssayMgr
    {
        string GetFluidPackages();
        string GetFPComponentList(string FPname);
        string CreateDefaultFluidPkg();
    }

    public enum RefsysChangeTypes
    {
        CompAdded = 0,
        CompRemoved = 1,
        CompSubstituted = 2,
        CompReordered = 3,
        FPkgAdded = 4,
        FPkgRemoved = 5,
        FPkgRenamed = 6,
        FPkgCompListSwitched = 7,
    }
}
