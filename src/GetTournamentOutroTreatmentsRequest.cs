/*
 * Builds the AJAX request, named "TournamentOutroTreatment_Get", that asks the server for
 * tournament outro treatments matching a table's buy-in, speed, seat count, tournament type, sub
 * game mode and extra metadata.
 */
using Wellezo.Casino.Network;
using Wellezo.Casino.Platform.SmartFox.Packets.Model;
using Wellezo.Poker.Lobby;
using static Wellezo.Poker.Smartfox.ServerInformation;

public class GetTournamentOutroTreatmentsRequest : AjaxRequest
{   
    public const string BuyinKey = "buyin";
    public const string SpeedKey = "speed";
    public const string TableSizeKey = "maxPlayers";
    public const string TournamentTypeKey = "tournamentType";
    public const string SubGameModeKey = "subGameMode";
    public const string MetaDataKey = "meta";

    public GetTournamentOutroTreatmentsRequest(
        long buyin,
        TableSelectorConfig.GameSpeed tableSpeed,
        int maxPlayersForTable,
        ServerType tournamentType,
        SubGameMode subGameMode,
        object metaData
    ) : base("TournamentOutroTreatment_Get")
    {
        // Each value goes under its matching key constant. Speed, tournament type and sub game
        // mode are passed as enum values, and the metadata is whatever object the caller supplies;
        // TournamentOutroFeature passes a string-to-string dictionary.
        AddParameter(GetTournamentOutroTreatmentsRequest.BuyinKey, buyin);
        AddParameter(GetTournamentOutroTreatmentsRequest.SpeedKey, tableSpeed);
        AddParameter(GetTournamentOutroTreatmentsRequest.TableSizeKey, maxPlayersForTable);
        AddParameter(GetTournamentOutroTreatmentsRequest.TournamentTypeKey, tournamentType);
        AddParameter(GetTournamentOutroTreatmentsRequest.SubGameModeKey, subGameMode);
        AddParameter(GetTournamentOutroTreatmentsRequest.MetaDataKey, metaData);
    }
}
