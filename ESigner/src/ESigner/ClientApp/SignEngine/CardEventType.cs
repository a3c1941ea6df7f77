/*
 * Smart card events: insertion, removal, or a status change.
 */
namespace ESigner.ClientApp.SignEngine;

public enum CardEventType
{
    Inserted,
    Removed,
    StatusChanged
}
