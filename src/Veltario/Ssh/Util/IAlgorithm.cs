/*
 * Declares an interface whose implementers expose only a read-only string Name.
 */
namespace Veltario.Ssh.Util {
        public interface IAlgorithm {
                string Name { get;
 }
        }
}
