/*
 * Seeds an empty database with an admin role and, when no users exist, an admin user linked to
 * that role. SeedData opens its own service scope, so the context it resolves is disposed with
 * that scope rather than tied to the caller's. The admin password comes from the site settings
 * snapshot and is stored only as the hash returned by the security service.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using PelteRia.Data.Context;
using PelteRia.Entities.Model;
using PelteRia.Services.Interfaces;
using PelteRia.ViewModels;
using System;
using System.Linq;

namespace PelteRia.Services.Implementaions
{
    public class DbInitializerService : IDbInitializerService
    {
        private readonly IServiceScopeFactory _scopeFactory;
        private readonly ISecurityService _securityService;
        private readonly IOptionsSnapshot<SiteSettings> _siteSettings;

        public DbInitializerService(IServiceScopeFactory scopeFactory, ISecurityService securityService, IOptionsSnapshot<SiteSettings> siteSettings)
        {
            _scopeFactory = scopeFactory;
            _securityService = securityService;
            _siteSettings = siteSettings;
        }

        public void SeedData()
        {
            using (var scope = _scopeFactory.CreateScope())
            { 
                // The context is resolved from the new scope instead of being injected, so it
                // lives only for this call.
                using (var db = scope.ServiceProvider.GetService<TalroVanContext>())
                {
                    var role = new Role()
                    {
                        Name = "admin",
                        Caption = "مدیر"
                    };
                    // Each seed step is guarded by an emptiness check, so running SeedData again
                    // on a seeded database adds nothing.
                    if (!db.Role.Any())
                    {
                        db.Add(role);
                        db.SaveChanges();
                    }

                    if (!db.User.Any())
                    {
                        var user = new User()
                        {
                            Name = "کاربر مدیر",
                            Mobile = "09000000000",
                            IsActive =true,
                            LastVisit =null,
                            PasswordHash = _securityService.GetSha256Hash(_siteSettings.Value.AdminPassword),
                            CreateDate = DateTime.Now,
                            Email = "admin@mail.example"
                        };
                        db.Add(user);
                        db.SaveChanges();
                        // The link is built from the role and user objects rather than ids,
                        // leaving the context to fill in the keys.
                        db.Add(new UserRole()
                        {
                            Role = role,
                            User = user,
                            CreateDate = DateTime.Now
                        });
                        db.SaveChanges();
                    }
                }
            }
        }
    }
}
