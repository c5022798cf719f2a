// Stand-in for XLua's ReflectionUse attribute (the Lua binding generator is not here): the attribute alone.
using System;

namespace XLua
{
    public partial class ReflectionUseAttribute : Attribute { }
}
