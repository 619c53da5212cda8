/*
 * Breadcrumb categories passed to ISentryService; EnumMember gives each one a lowercase wire name
 * for serializers that honor it, so Http becomes "http".
 */
using System.Runtime.Serialization;

namespace Service.Sdk.Tools;

[PublicAPI]
public enum BreadcrumbType
{
    [EnumMember(Value = "default")]
    Default,
    [EnumMember(Value = "debug")]
    Debug,
    [EnumMember(Value = "error")]
    Error,
    [EnumMember(Value = "navigation")]
    Navigation,
    [EnumMember(Value = "http")]
    Http,
    [EnumMember(Value = "info")]
    Info,
    [EnumMember(Value = "query")]
    Query,
    [EnumMember(Value = "transaction")]
    Transaction,
    [EnumMember(Value = "ui")]
    Ui,
    [EnumMember(Value = "user")]
    User
}
