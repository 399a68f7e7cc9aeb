namespace Oblatix.ManicTime.Shared.Teams;

public sealed record TeamSaved(Team Team);
