/*
 * Abstract link base that points to a custom field by id and by reference.
 */
namespace WorkingTimer.Core.Models
{
    public abstract class EntityToCustomField
    {
        public int CustomFieldId { get; set; }
        public CustomField CustomField { get; set; }
    }
}
