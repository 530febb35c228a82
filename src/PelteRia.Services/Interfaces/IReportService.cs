/*
 * Lists report types for users, records user reports, manages report types, pages reports, adds
 * reviews and marks reports seen. Every method returns a Task.
 */
using PelteRia.ViewModels;
using PelteRia.ViewModels.Report;

namespace PelteRia.Services.Interfaces;

public interface IReportService
{
    Task<List<ReportTypeUserDto>> GetUserReportType();

    Task InsertUserReport(ReportUserDto model);

    Task<PagedQueryResult<ReportTypeDto>> GetPagedReportType(ReportTypeQueryDto model);

    Task AddReportType(ReportTypeDto model);

    Task EditReport(ReportTypeDto model);

    Task SetStatus(int id);

    Task<PagedQueryResult<ReportDto>> GetPagedReport(ReportQueryDto model);

    Task AddReportReview(ReportDto model);

    Task SetSeen(int id);

    Task<List<SatraReportDto>> GetSatraReport(int page, int pageSize);
}
