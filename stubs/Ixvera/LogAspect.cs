// Stands in for the controller's logging aspect ([LogAspect.IxveraLog]): it does nothing.
using System;

namespace LogAspect
{
    [AttributeUsage(AttributeTargets.Class)]
    public class IxveraLogAttribute : Attribute
    {
    }
}
