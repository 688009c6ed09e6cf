/*
 * Account-scoped custom field definition; default, minimum and maximum values are held as strings
 * whatever the Type says.
 */
using System;

namespace WorkingTimer.Core.Models
{
    public interface ICustomField
    {
        int Id { get; set; }
        long AccountId { get; set; }
        Guid LastMessageId { get; set; }
        string DefaultValue { get; set; }
        string Description { get; set; }
        bool IsCompany { get; set; }
        bool IsRequired { get; set; }
        string MaxValue { get; set; }
        string MinValue { get; set; }
        string Name { get; set; }
        string Type { get; set; }
    }
}
