/*
 * Keeps per-profile period values in the period_info table, one row per profile, year, month and
 * day: month rows use day 0, year rows are found by month 0, and day rows hold JSON. Readers turn
 * the Info text into MonthInfo, YearInfo or DayInfo and return null when the row is missing or
 * can't be parsed. Set writes in a transaction or on the caller's connection and, for local
 * changes by users not signed in anonymously, publishes the new value paired with the previous
 * one.
 */
namespace WorkingTimer.SharedLogic.Stores{using System;using System.Collections.Generic;using System.Linq;using System.Threading.Tasks;using Extensions;using Newtonsoft.Json;using SharedObjects.Auth;using SharedObjects.Interfaces;using SharedObjects.Models;using LorneVex.Core.Mobile.Interfaces;using WorkingTimer.Core.Interfaces;using WorkingTimer.Core.Events.PeriodInfo;using MonthInf = LorneVex.WorkingTimer.Core.Events.PeriodInfo.MonthInfoModified;using YearInf = LorneVex.WorkingTimer.Core.Events.PeriodInfo.YearInfoModified;using DayInf=WorkingTimer.Core.Events.PeriodInfo.DayInfoModified;public class PeriodInfoStore:BaseStore,IPeriodInfoStore{ private const string TAG = "PERIOD INFO DS"; private readonly Identity _identity;private readonly IAnalytics _analytics; private readonly IBus _bus;private readonly IProfileStore _profileStore;public PeriodInfoStore(ISQLite sqlite,Identity identity,IBus bus,IProfileStore profileStore,IAnalytics analytics):base(sqlite){this._identity=identity;this._bus=bus;this._analytics=analytics;this._profileStore=profileStore;}
/// <summary>
/// Blanks the Info text through Set rather than removing the row, so the change is published like
/// any other edit.
/// </summary>
public Task Delete<TInfo>(TInfo info) where TInfo : PeriodInfo{info.Info = string.Empty;return this.Set(info);}
/// <summary>
/// Info must parse as a decimal, for example "7.5" gives 7.5; otherwise null is returned.
/// </summary>
public async Task<MonthInfo> GetMonth(long profileId,int year,int month){var info=await Get("profile_id = ? AND year = ? AND month = ? AND day = 0",null,profileId, year, month);if(info==null){return null;}if(info.Info==null||!decimal.TryParse(info.Info,out var infoValue)){return null;}return new MonthInfo(profileId,year,month,infoValue);}
/// <summary>
/// Year rows are matched by month 0 with no day condition.
/// </summary>
public async Task<YearInfo> GetYear(long profileId,int year){var info=await Get("profile_id = ? AND year = ? AND month = 0",null,profileId,year);if (info == null)
    {return null;}if (info.Info == null || !decimal.TryParse(info.Info, out var infoValue)){return null;}return new YearInfo(info.ProfileId,info.Year,infoValue);}
/// <summary>
/// With a connection the query runs synchronously on it and so sees that transaction's writes;
/// otherwise the first row from the shared async connection is returned.
/// </summary>
private async Task<PeriodInfo> Get(string where,SQLite.SQLiteConnection connection=null,params object[] parameters){var query = "SELECT * FROM [period_info] WHERE " + where;if (connection == null){return (await dbHelper.GetAsyncDB().QueryAsync<PeriodInfo>(query, parameters)).FirstOrDefault();}return connection.FindWithQuery<PeriodInfo>(query, parameters);}
/// <summary>
/// Argument errors reach the caller, but errors inside the write are tracked and swallowed. The old
/// row is looked up before the transaction, first by id and then by profile, year, month and day,
/// so a new object for an existing period updates that row and adds no duplicate.
/// </summary>
public async Task Set<TInfo>(TInfo info,bool isFromEvent=false,SQLite.SQLiteConnection connection=null) where TInfo : PeriodInfo{if(info==null)
{throw new ArgumentNullException(nameof(info));}if(info.ProfileId<=0)
{throw new ArgumentException("Profile does not exist.");}PeriodInfo oldInfo=null;if(info.Id>0)
{oldInfo=await Get($"id = {info.Id}",connection);}oldInfo=oldInfo??await Get("profile_id = ? AND year = ? AND month = ? AND day = ?",connection,info.ProfileId,info.Year,info.Month,info.Day);Func<SQLite.SQLiteConnection,Task> func=async(conn)=>
{try
{
// An update rewrites only the info column of the matched row.
if(oldInfo!=null)
{conn.Execute("UPDATE period_info SET info = ? WHERE id = ?", info.Info, oldInfo.Id);}
else
{conn.Insert(info);}
// eventA holds the new value and eventB the old one, or 0 when there was no old row; for example,
// an old month Info of "2" and a new TransferredOvertime of 5 publish 5 paired with 2. Old day
// values come from the old row's JSON WorkHours. An info that is none of the three types is
// written without an event.
if(!isFromEvent&&!(this._identity.IsSignInAnonymous()))
{var profile=await this._profileStore.GetProfile(info.ProfileId,conn);IWtEvent eventA=null;IWtEvent eventB=null;var monthInfo=info as MonthInfo;if(monthInfo!=null){eventA=new MonthInf(this._identity.GetUserId(),profile.ProfileGuid,monthInfo.Month,monthInfo.Year){TransferredOvertime=monthInfo.TransferredOvertime,EventType="MonthInfoModified"};eventB=new MonthInf(this._identity.GetUserId(),profile.ProfileGuid,monthInfo.Month,monthInfo.Year){TransferredOvertime=decimal.TryParse(oldInfo?.Info,out var oldOvertime)?oldOvertime:0m,EventType="MonthInfoModified"};}else{var yearInfo=info as YearInfo;if(yearInfo!=null){eventA=new YearInf(this._identity.GetUserId(),profile.ProfileGuid,yearInfo.Year){RemainingVacation=yearInfo.RemainingVacation,EventType="YearInfoModified"};eventB=new YearInf(this._identity.GetUserId(),profile.ProfileGuid,yearInfo.Year){RemainingVacation=decimal.TryParse(oldInfo?.Info,out var oldVacation)?oldVacation:0m,EventType="YearInfoModified"};}else{var dayInfo=info as DayInfo;if(dayInfo!=null){eventA=new DayInf(this._identity.GetUserId(),profile.ProfileGuid,dayInfo.Year,dayInfo.Month,dayInfo.Day){WorkHours=dayInfo.Content?.WorkHours,EventType="DayInfoModified"};eventB=new DayInf(this._identity.GetUserId(),profile.ProfileGuid,dayInfo.Year,dayInfo.Month,dayInfo.Day){WorkHours=string.IsNullOrEmpty(oldInfo?.Info)?0:JsonConvert.DeserializeObject<DayInfoContent>(oldInfo.Info)?.WorkHours??0,EventType="DayInfoModified"};}}}if (eventA!=null){await this._bus.PublishAsync(eventA, eventB,conn);}}}catch (Exception ex){ this._analytics.TrackException(ex);}};if (connection==null){await dbHelper.GetAsyncDB().RunInTransactionWithWaiting(func,this._analytics);}else{await func(connection);}}
/// <summary>
/// One ? placeholder per profile of the current identity.
/// </summary>
public async Task<List<PeriodInfo>> GetAll(){var db = dbHelper.GetAsyncDB();var profileIds = this._identity.Profiles?.Select(p => p.Id).ToList() ?? new List<long>();var query = "SELECT * FROM [period_info] WHERE profile_id IN (" + string.Join(",", profileIds.Select(p => "?")) + ")";return (await db.QueryAsync<PeriodInfo>(query, profileIds.Cast<object>().ToArray())).ToList();}
public Task<DayInfo> GetDay(long profileId,DateTime date)=>GetDay(profileId, date.Year, date.Month, date.Day);
/// <summary>
/// Info is JSON for DayInfoContent, and only WorkHours is copied into the result; a row that
/// deserializes to null gives null.
/// </summary>
public async Task<DayInfo> GetDay(long profileId,int year,int month,int day){var info=await Get("profile_id = ? AND year = ? AND month = ? AND day = ?",null,profileId,year, month,day);if(info==null){return null;}var values=JsonConvert.DeserializeObject<DayInfoContent>(info.Info);if(values==null){ return null;}return new DayInfo(info.ProfileId,info.Year,info.Month,info.Day,values.WorkHours);}
}}
