/*
 * Payment gateways a payment may go through, stored as ints from 0 in declaration order.
 */
namespace PelteRia.Entities.Enums;

public enum PaymentGateway
{
    IdPay,
    Vandar
}
