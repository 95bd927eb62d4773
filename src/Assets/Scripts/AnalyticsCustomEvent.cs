/*
 * Names the custom analytics events: invites sent and games started per 7x7 or 11x11 board, games
 * finished with the reason they ended, two chance events, and tutorial start and finish.
 */
using UnityEngine;
using UnityEngine.UI;
using Galranix;
using UnityEngine.EventSystems;

/// <summary>
/// Members take implicit integer values in declaration order, so inserting one shifts the value of
/// every later member.
/// </summary>
public enum AnalyticsCustomEvent
{
    Invite7x7Sent,
    Invite11x11Sent,

    Game7x7Started,
    Game11x11Started,

    Game7x7Finished_FieldFilled,
    Game7x7Finished_TimeIsUp,
    Game7x7Finished_PlayerSurrendered,
    Game7x7Finished_BothPlayersPassed,

    Game11x11Finished_FieldFilled,
    Game11x11Finished_TimeIsUp,
    Game11x11Finished_PlayerSurrendered,
    Game11x11Finished_BothPlayersPassed,
    Chance_Chips,
    Chance_Coins,

    TutorialStarted,
    TutorialFinished
};
