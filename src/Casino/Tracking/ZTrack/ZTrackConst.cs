/*
 * Six enums name the values that fill the levels of a ZTrack count stat, from counter down to
 * genus. ZTrackPhpWrapper.AddField sends an Enum through ToString(), not its IFormattable path, so
 * each member reaches the backend as its exact name. Changing a member's spelling or case changes
 * the stat's text, while reordering members changes nothing that is sent.
 */
namespace Wellezo.Casino.Tracking.ZTrack
{
    /// <summary>
    /// Names of the ZTrack levels the game reports under. A value is sent as its name
    /// (ToString), so each member is spelled as the backend expects it.
    /// </summary>
    public static class ZTrackConst
    {
        /// <summary>
        /// The counter (top level) of a stat.
        /// </summary>
        public enum Counter
        {
            /// <summary>
            /// Members are listed alphabetically. That order and the numeric values play no part in
            /// what the wrapper sends.
            /// </summary>
            challenge_ftue,
            challenge_lobby,
            challenge_menu,
            events,
            /// <summary>
            /// AuthFlowTracker sends this same text through its own string constant "flow", so its
            /// stats and any stat sent with Counter.flow share one counter.
            /// </summary>
            flow,
            generic_popup,
            leagues,
            leaguesv2,
            lobby_button,
            loyalty,
            player,
            social,
            table,
            tin,
            watch_to_earn,
            zade_decision,
            zade_request,
        }

        /// <summary>
        /// Where the stat happened (second level).
        /// </summary>
        public enum Kingdom
        {
            /// <summary>
            /// Several names repeat across these enums, such as table, lobby and chip_gifts. They
            /// are distinct members of distinct types but send identical text.
            /// </summary>
            center,
            chip_gifts,
            credit_available,
            disconnect_banner,
            event_screen,
            feed_share,
            feedback,
            hub,
            leaderboard,
            lobby,
            lobby_card,
            loyalty_lobby_button,
            lucky_bonus,
            main_menu,
            marketing_banner,
            permanent_placement,
            play_now,
            popup_dialog,
            profile,
            purchases,
            recaptcha,
            redeem_menu,
            rules_prizes,
            settings,
            /// <summary>
            /// The wrapper takes each level as object, so the field a value fills depends only on
            /// the argument position. With Counter.table and Kingdom.table, a stat carries "table"
            /// in both its counter and kingdom fields.
            /// </summary>
            table,
            table_invite,
            tournament_end_message,
            w2e_lobby_button,
            w2e_video,
        }

        /// <summary>
        /// Third level: the part of that place.
        /// </summary>
        public enum Phylum
        {
            /// <summary>
            /// AuthFlowTracker fills the phylum slot with whatever string its callers pass, not
            /// with this enum.
            /// </summary>
            cancel,
            chip_gifts,
            close,
            cs,
            cs_status,
            events,
            failed,
            /// <summary>
            /// This member is sent in exactly this mixed case, unlike its neighbours, because
            /// ToString keeps the case as written.
            /// </summary>
            FB_Share_Dialog,
            frame,
            ftue,
            holdem,
            invite,
            lb_click,
            league_history,
            lobby,
            mtt,
            open,
            opt_out_confirmation_popup,
            rtl,
            rules_prizes,
            settings,
            shootout,
            show_loyalty_points,
            sit_n_go,
            social_center,
            store,
            tab_switch,
            update_available,
            user,
            zade,
            zade_interstitial,
            zade_menu,
            zade_prestitial,
            zade_w2e,
        }

        /// <summary>
        /// Fourth level: what the player met there.
        /// </summary>
        public enum Class
        {
            /// <summary>
            /// AuthFlowTracker puts its flow source in the class slot, lowercased ("cold", "lobby",
            /// "signout", "classicxpromo"). Class.lobby therefore sends the same text as a
            /// lobby-sourced flow.
            /// </summary>
            buddy_popup,
            buychips,
            buygold,
            cancel,
            career,
            claim_another,
            /// <summary>
            /// Genus also has click. Both send "click", and the argument position decides whether
            /// it lands in the class or the genus field.
            /// </summary>
            click,
            close,
            confirm,
            confirm_k_disconnected,
            connected,
            friend_invite,
            ftue,
            grant_failure,
            grant_success,
            having_fun,
            info_page,
            intro,
            invite_popup,
            leaderboard,
            league,
            live_join,
            lobby,
            normal,
            optedout,
            playnow,
            popup,
            referrals_claim,
            referrals_redeem,
            referrals_share,
            rewards,
            seated,
            seated_bp,
            seated_bp_same_hand,
            skip_round,
            softgating,
            spectate,
            spectate_bp,
            stood_up,
            tin_spin,
            toggle,
            trying_to_connect,
            updated,
            view,
            w2e_confirmation,
            w2e_dialog,
            w2e_fail,
            w2e_watch_again,
            waiting_to_connect,
            watch_to_earn_button,
        }

        /// <summary>
        /// Fifth level: the detail.
        /// </summary>
        public enum Family
        {
            /// <summary>
            /// FailedToMakeZTrackCall only logs the values it receives, so a member passed there
            /// never reaches the backend.
            /// </summary>
            app_entry,
            buddy_join,
            bust_out,
            button_table,
            cancel,
            challenges_collect_reward,
            challenges_complete,
            challenges_new,
            challenges_tickets,
            client,
            close,
            copy,
            email,
            fail,
            invite_pn,
            join_fail,
            learn_more,
            limit,
            lobby,
            lucky_bonus,
            mega_lucky_bonus,
            mfs,
            no,
            other,
            preload,
            rtl,
            send,
            share,
            store,
            success,
            text,
            uninitialized,
            video_end,
            yes,
        }

        /// <summary>
        /// Sixth level: what happened (view, click...).
        /// </summary>
        public enum Genus
        {
            /// <summary>
            /// AuthFlowTracker passes plain strings "view", "click", "success" and "fail" in the
            /// genus slot. These match the text of the members of the same names here.
            /// </summary>
            auto_close,
            button_click,
            click,
            close,
            disabled,
            enter_code,
            error,
            expired,
            fail,
            failed_display,
            failed_load,
            failure,
            hidden,
            invite,
            loaded,
            opt_in,
            opt_out,
            play_again,
            previously_granted,
            sent_for_validation,
            share,
            skipped,
            submit,
            success,
            /// <summary>
            /// Class also has view, and the argument position again decides which field receives
            /// it.
            /// </summary>
            view,
            view_terms,
        }
    }
}
