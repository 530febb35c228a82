/*
 * Hashes a string's UTF-8 bytes with SHA-256 and returns Base64, always 44 characters.
 * TokenStoreService stores these hashes.
 */
using PelteRia.Services.Interfaces;
using System;
using System.Security.Cryptography;
using System.Text;

namespace PelteRia.Services.Implementaions
{
    public class SecurityService : ISecurityService
    {
        public string GetSha256Hash(string input)
        {
            return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(input)));
        }
    }
}
