/*
 * Tag event linking a tag to a profile, with a generated event id; the tag is EntityId and the
 * profile id travels as a string.
 */
using MassTransit;
using System;

namespace WorkingTimer.Core.Events
{
    public class TagAddedToProfile : TagEvent
    {
        public TagAddedToProfile() { }

        public TagAddedToProfile(Guid tagId, long accountId, string profileId) : base(NewId.NextGuid(), nameof(TagAddedToProfile), tagId, accountId)
        {
            ProfileId = profileId;
        }

        public string ProfileId { get; set; }
    }
}
