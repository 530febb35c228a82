/*
 * Holds a security service and the user, user-role and role sets, all taken from the injected unit
 * of work in the constructor. The class declares no methods besides that constructor, so nothing
 * in it reads or changes those sets.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Microsoft.EntityFrameworkCore;
using PelteRia.Data.Context;
using PelteRia.Entities.Model;
using PelteRia.Services.Interfaces;
using PelteRia.Utilities;
using PelteRia.ViewModels;
using PelteRia.ViewModels.Voucher;

namespace PelteRia.Services.Implementaions
{
    public  class WinAppService : IWinAppService
    {

        private readonly ISecurityService _securityService;
        private readonly IUnitOfWork _uow;
        private readonly DbSet<User> _users;
        private readonly DbSet<UserRole> _userRole;
        private readonly DbSet<Role> _role;

        public WinAppService(IUnitOfWork uow, ISecurityService securityService)
        {
            _securityService = securityService;
            _uow = uow;
            _users = _uow.Set<User>();
            _userRole = _uow.Set<UserRole>();
            _role = _uow.Set<Role>();
        }
    }
}
