/*
 * Byte-backed gender codes starting at 1, so a default 0 matches no member.
 */
namespace PelteRia.Entities.Enums;

public enum Gender : byte
{
    Male = 1,
    Female = 2
}
