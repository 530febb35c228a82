/*
 * Records one payment outcome: amount, status, card number, verification result and tracking
 * references. It is optionally linked to a PaymentInit through PaymentInitId.
 */
using System;

namespace PelteRia.Entities.Model;

public class PaymentResult
{
    public long Id { get; set; }

    public long Amount { get; set; }

    public int OperationTypeId { get; set; }

    public int TransactionTypeId { get; set; }

    public long? PaymentInitId { get; set; }

    public string? TransId { get; set; }

    public int? Status { get; set; }

    public string? CardNumber { get; set; }

    public string? Message { get; set; }

    public DateTime? CreateDate { get; set; }

    /// <summary>
    /// Three states: true, false, or null when unset.
    /// </summary>
    public bool? IsVerified { get; set; }

    public string? VerifyErrorCode { get; set; }

    public string? VerifyErrorMessage { get; set; }

    /// <summary>
    /// TrackId is numeric, while RefNumber and TrackingCode are text.
    /// </summary>
    public long? TrackId { get; set; }

    public string? RefNumber { get; set; }

    public string? TrackingCode { get; set; }

    public virtual PaymentInit? PaymentInit { get; set; }
}
