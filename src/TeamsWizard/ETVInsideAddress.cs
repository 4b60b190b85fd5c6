/*
 * Data classes that System.Text.Json fills from the directory lookup reply, with data entries,
 * records, entry details, services and source info nested as arrays. Under the default options
 * that PostREST uses, JSON names must match these property names exactly, including case, or the
 * property keeps its default. Search reads only Data[0], its first SourceInfo and first EtvRecord,
 * that record's first EntryAdd, and the Services whose TypeGrpCode is TEL or NATEL.
 */
using System;
using System.Text.Json.Serialization;

namespace TeamsWizard
{
    public class ETVInsideAddress
    {
        /// <summary>
        /// DateTime fields need ISO 8601 text; any other format makes deserialization throw, which
        /// PostREST logs.
        /// </summary>
        public DateTime RequestDate { get; set; }
        public DateTime ResponseDate { get; set; }
        public int ExecutionId { get; set; }
        public bool IsError { get; set; }
        public float ErrorCode { get; set; }
        /// <summary>
        /// Properties typed object receive the raw JSON element rather than a typed value.
        /// </summary>
        public object ErrorText { get; set; }
        /// <summary>
        /// Search counts the reply as a hit only when IsError is false and this count is above 0;
        /// it does not check Data itself.
        /// </summary>
        public int DataCount { get; set; }
        public Datum[] Data { get; set; }
    }

    public class Datum
    {
        public Etvrecord[] EtvRecords { get; set; }
        public Sourceinfo[] SourceInfo { get; set; }
    }

    public class Etvrecord
    {
        public string EntryId { get; set; }
        public string TypeCode { get; set; }
        public string EntryCode { get; set; }
        public DateTime ValidFrom { get; set; }
        public DateTime ValidTo { get; set; }
        public object Hierarchies { get; set; }
        public Entryadd[] EntryAdds { get; set; }
        public object LocationsDir { get; set; }
        public object Categories { get; set; }
    }

    public class Entryadd
    {
        public int EntrySortNo { get; set; }
        public string Title { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string LastnameSuffix { get; set; }
        public string Street { get; set; }
        public string HouseNo { get; set; }
        public string PoBox { get; set; }
        public string Zip { get; set; }
        public string Location { get; set; }
        public string LocationPostId { get; set; }
        public string Country { get; set; }
        public string StateCode { get; set; }
        public string FirstnameSuffix { get; set; }
        public string Femalename { get; set; }
        public string Profession { get; set; }
        public string ProfessionSuffix { get; set; }
        public string StreetSuffix { get; set; }
        public string HouseDesc { get; set; }
        public string Appartment { get; set; }
        public string Floor { get; set; }
        public string LocationPostSuffix { get; set; }
        public string TypeCode { get; set; }
        public DateTime ValidFrom { get; set; }
        public DateTime ValidTo { get; set; }
        /// <summary>
        /// A missing Services array stays null; Search then fails on its service lookup and returns
        /// the partly filled Address.
        /// </summary>
        public Service[] Services { get; set; }
        public object Geo { get; set; }
    }

    public class Service
    {
        public string TypeGrpCode { get; set; }
        public string Value { get; set; }
        public string ValuePre { get; set; }
        public DateTime ValidFrom { get; set; }
        public DateTime ValidTo { get; set; }
        /// <summary>
        /// Copied to Address.NoPromo from the first TEL service.
        /// </summary>
        public bool IsNoAdvert { get; set; }
        public int SortNo { get; set; }
    }

    public class Sourceinfo
    {
        public int SourceId { get; set; }
        public string SourceDescription { get; set; }
        public Parameter Parameter { get; set; }
        public int ResultCount { get; set; }
        public int StatusId { get; set; }
        public string StatusDescription { get; set; }
        public object Errors { get; set; }
        public object Infos { get; set; }
    }

    public class Parameter
    {
        public int SortOrder { get; set; }
        public bool Must { get; set; }
    }
}
