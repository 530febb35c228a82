/*
 * Registers one-way AutoMapper maps from the two paged transaction types into their list view
 * models, copying members by matching names.
 */
using AutoMapper;
using PelteRia.Entities.Model;
using PelteRia.ViewModels.Payment;

namespace ZenviZa.Mapper.Profiles
{
    public class PaymentProfile : Profile
    {
        public PaymentProfile()
        {
            CreateMap<Sp_GetPagedUserTransaction, UserPaymentListViewModel>();
            CreateMap<Sp_GetPagedTransaction, TransactionPagedViewModel>();
        }
    }
}
