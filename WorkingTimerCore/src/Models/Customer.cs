/*
 * A customer entity that adds only a name to the base fields.
 */
namespace WorkingTimer.Core.Models
{
    public class Customer : BaseModel
    {
        public string Name { get; set; }
    }
}
