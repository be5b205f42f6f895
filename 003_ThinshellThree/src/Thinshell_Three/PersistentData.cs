using CShellApp;
using System.Xml.Serialization;

namespace Thinshell_Three
{
}
