using System.Collections.Generic;
using WDOrionAPI.Serializable;

namespace WDOrionAPI.Concrete
{
    /// <summary>
    /// The user accounts of a device.
    /// </summary>
    public class Users : List<User>
    {
    }
}
