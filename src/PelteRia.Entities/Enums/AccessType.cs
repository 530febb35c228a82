/*
 * Video access levels, stored as ints in declaration order: Free 0, Subscriber 1, Advertisement 2.
 */
namespace PelteRia.Entities.Enums;

public enum AccessType
{
    Free,
    Subscriber,
    Advertisement
}
