/*
 * Tag event unlinking a tag from a profile, with a generated event id; the tag is EntityId and the
 * profile id travels as a string.
 */
using MassTransit;
using System;

namespace WorkingTimer.Core.Events
{
    public class TagRemovedFromProfile : TagEvent
    {
        public TagRemovedFromProfile() { }

        public TagRemovedFromProfile(Guid tagId, long accountId, string profileId) : base(NewId.NextGuid(), nameof(TagRemovedFromProfile), tagId, accountId)
        {
            ProfileId = profileId;
        }

        public string ProfileId { get; set; }
    }
}
