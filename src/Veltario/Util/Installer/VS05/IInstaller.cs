/*
 * Installs or uninstalls a tab; the two calls are counterparts.
 */
namespace Veltario.Util.Installer.VS05
{
    public interface IInstaller
    {
        void InstallTab();

        void UninstallTab();
    }
}
