// Stand-in for Beebyte Obfuscator: the SkipRename attribute (nothing is renamed here).
namespace Beebyte.Obfuscator
{
    public class SkipRenameAttribute : System.Attribute { }
}
