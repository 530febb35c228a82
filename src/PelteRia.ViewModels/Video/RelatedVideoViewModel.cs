/*
 * One related-video entry: the video's and its cartoon's ids and titles, description, cover,
 * subscription flag, access type, duration and visit count. Ids are strings here, unlike the
 * numeric ids in VideoByIdViewModel.
 */
using System;
using PelteRia.Entities.Enums;

namespace PelteRia.ViewModels.Video;

public class RelatedVideoViewModel
{
    public string Id { get; set; }
    public string Title { get; set; }
    public string CartoonId { get; set; }
    public string CartoonTitle { get; set; }
    public string Description { get; set; }
    public string CoverImagePath { get; set; }
    public bool HasSubscription { get; set; }
    public AccessType AccessType { get; set; }
    public TimeSpan Duration { get; set; }
    public long VisitCount { get; set; }
}
