/*
 * Stores day notes in the local SQLite notes table and, for signed-in users who are not anonymous,
 * publishes each local insert, update or delete to the bus as a pair of events: the change and a
 * second event for the opposite or previous state. Writes run in a waiting transaction unless the
 * caller passes an open connection, which they then share. Event payloads get the owning profile's
 * guid from GetProfileGuidByNote.
 */
namespace WorkingTimer.SharedLogic.Stores{using System;using System.Collections.Generic;using System.Linq;using System.Threading.Tasks;using SharedLogic.Extensions;using LorneVex.Core.Mobile.Interfaces;using WorkingTimer.Core.Events;using WorkingTimer.Core.Events.Generic;using WorkingTimer.SharedObjects.Auth;using WorkingTimer.SharedObjects.Interfaces;using WorkingTimer.SharedObjects.Models;public class NotesStore:BaseStore,INotesStore{private readonly IProfileStore _profileStore;private readonly IAnalytics _analytics;private readonly IBus _bus;private readonly Identity _identity;public NotesStore(ISQLite sqlite,Identity identity,IProfileStore profileStore,IAnalytics analytics,IBus bus):base(sqlite){this._identity=identity;this._analytics=analytics;this._bus=bus;this._profileStore=profileStore;}
/// <summary>
/// A note with no id yet, or an import, is inserted; any other note is updated by id, and the
/// update is published with the stored old row. Events are skipped for changes replayed from the
/// bus (isFromEvent) and for anonymous sign-in. Any exception is tracked and swallowed, so callers
/// see no failure.
/// </summary>
public async Task SetNote(Note note,bool isImport=false,bool isFromEvent=false,SQLite.SQLiteConnection connection=null){Func<SQLite.SQLiteConnection,Task> func=async(conn)=>
{var constructSyncedData=!isFromEvent&&!(this._identity.IsSignInAnonymous());if(note.Id<=0||isImport)
{if(conn.Insert(note)>0&&constructSyncedData)
{
    // Stamps the note's own profile guid before building events so GetProfileGuidByNote returns it
    // without a further lookup.
    if(note.ProfileGuid==Guid.Empty)note.ProfileGuid=await this.GetProfileGuidByNote(note);
    var ev=await this.GetCreatedEvent(note);
    var deletedEv=await this.GetDeletedEvent(note);
    // The created event goes out with a deleted event for the same profile, day, month and year.
    await this._bus.PublishAsync(ev,deletedEv,conn);
}}
else
{var oldNote=conn.Query<Note>("SELECT * FROM notes WHERE id = ?", note.Id).FirstOrDefault();if(conn.Update(note)==1&&constructSyncedData)
{var ev=await this.GetModifiedEvent(note);var oldEv=await this.GetModifiedEvent(oldNote);await this._bus.PublishAsync(ev,oldEv,conn);}
}};try
{if(connection==null)
{await dbHelper.GetAsyncDB().RunInTransactionWithWaiting(func,this._analytics);}else
{await func(connection);}}catch(Exception ex)
{this._analytics.TrackException(ex);}}
/// <summary>
/// The note is loaded through the shared async connection, not conn, and an unknown id returns
/// quietly. The created event is built before the row is removed so it can go with the deleted
/// event. Publishing needs exactly one deleted row, and anonymous sign-in is not checked here.
/// </summary>
public async Task DeleteNote(long id,bool isFromEvent=false,SQLite.SQLiteConnection connection=null){Func<SQLite.SQLiteConnection,Task> func=async(conn)=>
{var note=await this.Get(id);if(note==null)return;
var invEvent=await this.GetCreatedEvent(note);if(conn.Delete(note)==1&&!isFromEvent)
{var ev=await this.GetDeletedEvent(note);await this._bus.PublishAsync(ev,invEvent,conn);}};
try
{
if(connection==null)
{await dbHelper.GetAsyncDB().RunInTransactionWithWaiting(func,this._analytics);}
else
{await func?.Invoke(connection);}}catch(Exception ex)
{this._analytics.TrackException(ex);}}
/// <summary>
/// Removes every note of the current user's profiles in one statement, with no events and no
/// exception handling.
/// </summary>
public async Task DeleteAllNotes(SQLite.SQLiteConnection connection=null){string whereStatement="profile_id IN (SELECT id FROM profile WHERE account_id = ?)";var query="DELETE FROM [notes] WHERE "+whereStatement;
if(connection==null)
{await dbHelper.GetAsyncDB().ExecuteAsync(query,this._identity.GetUserId());}
else
{connection.Execute(query,this._identity.GetUserId());}}
/// <summary>
/// One ? placeholder per identity profile, so two profiles give "profile_id IN (?,?)".
/// </summary>
public async Task<IEnumerable<Note>> GetAllNotes(){var db = dbHelper.GetAsyncDB();var profileIds = this._identity.Profiles?.Select(p => p.Id).ToList() ?? new List<long>();var placeholders = string.Join(",", profileIds.Select(p => "?"));return await db.QueryAsync<Note>("SELECT * FROM [notes] WHERE profile_id IN (" + placeholders + ")", profileIds.Cast<object>().ToArray());}
/// <summary>
/// A filter is added only when set: profileId -1, year or day of 0 or below, and month below 0 mean
/// any. Example: profileId 5, year 0, month 3, day 0 gives "profile_id = 5 AND month = 3"; the
/// first match is returned.
/// </summary>
public async Task<Note> GetNoteByDay(int day,int month,int year,long profileId){string whereStatement = profileId != -1 ? $"profile_id = {profileId}" : string.Empty;if (year > 0){if (whereStatement.Length != 0){whereStatement += " AND ";}whereStatement += $"year = {year}";}if (month >= 0){if (whereStatement.Length != 0){whereStatement += " AND ";}whereStatement += $"month = {month}";}if (day > 0){if (whereStatement.Length != 0){whereStatement += " AND ";}whereStatement += $"day = {day}";}return (await this.dbHelper.GetAsyncDB().QueryAsync<Note>("SELECT * FROM [notes] WHERE " + whereStatement)).FirstOrDefault();}
private Task<Note> Get(long id){return this.dbHelper.GetAsyncDB().FindAsync<Note>(id);}
/// <summary>
/// Events carry the stored month minus one, so a note with month 3 is sent with 2.
/// </summary>
private async Task<NoteCreated> GetCreatedEvent(Note note)=>new NoteCreated(await this.GetProfileGuidByNote(note),this._identity.GetUserId())
{
Content=note.Content,Day=note.Day,Month=note.Month-1,Year=note.Year};
private async Task<NoteDeleted> GetDeletedEvent(Note note)=>new NoteDeleted(await this.GetProfileGuidByNote(note),this._identity.GetUserId(),Guid.Empty){Day=note.Day,Month=note.Month-1,Year=note.Year};
private async Task<NoteModified> GetModifiedEvent(Note note)=>new NoteModified(await this.GetProfileGuidByNote(note),this._identity.GetUserId(),Guid.Empty)
{
Content=note.Content,Day=note.Day,Month=note.Month-1,Year=note.Year};
/// <summary>
/// The guid comes from the note itself, else from the profile with its ProfileId (selected profile,
/// identity cache, then profile store), else from the selected profile, else Guid.Empty.
/// </summary>
private async Task<Guid> GetProfileGuidByNote(Note note)
{if(note.ProfileGuid!=Guid.Empty)
{
return note.ProfileGuid;}
if(note.ProfileId>0)
{var profile=(this._identity.SelectedProfile?.Id==note.ProfileId?this._identity.SelectedProfile:null)??this._identity.TryGetProfile(note.ProfileId)??(await this._profileStore.GetProfile(note.ProfileId));if(profile!=null)
{return profile.ProfileGuid;}}
return this._identity.SelectedProfile?.ProfileGuid??Guid.Empty;}
/// <summary>
/// Publishes a created and deleted pair for each note whose profile has a guid, outside any
/// transaction; with no such profile, no query runs.
/// </summary>
public async Task SyncOldData(){var profilesWithGuid=(await _profileStore.GetAllProfiles(true)).Where(p=>p.ProfileGuid!=Guid.Empty);var queryWhere=string.Join(" OR ",profilesWithGuid.Select(x=>$"profile_id = {x.Id}"));if(queryWhere.Length==0)return;var notes=await dbHelper.GetAsyncDB().QueryAsync<Note>("SELECT * FROM [notes] WHERE "+queryWhere);foreach(var note in notes){var ev=await this.GetCreatedEvent(note);var deletedEv=await this.GetDeletedEvent(note);await this._bus.PublishAsync(ev,deletedEv);}}
}}
