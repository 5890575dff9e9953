/*
 * Reads a file's text using the encoding the caller passes.
 */
using System.Text;

namespace Amazon.Scvmm.Model.Interfaces
{
    public interface IFileHelper
    {
        string ReadFile(string path, Encoding encoding);
    }
}
