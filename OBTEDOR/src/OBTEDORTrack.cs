/*
 * Holds analytics event keys as string constants, plus three static methods that each take such a
 * key. Keys are dot-separated paths under two roots, capture and ux_analysis. Each constant's name
 * is TRACK_ followed by its key, with every dot written as a double underscore; a single
 * underscore stays part of a segment. The methods are static, so callers need no instance even
 * though the class is a MonoBehaviour. Each method branches on Application.platform to tell the
 * Unity editor apart from built players.
 */
using UnityEngine;

public class OBTEDORTrack : MonoBehaviour
{
    /// <summary>
    /// Keys under capture.semantics are three segments deep, e.g. capture.semantics.semanticstime
    /// becomes TRACK_capture__semantics__semanticstime. When adding a key, keep the name and the
    /// value in step by this rule, so that the name alone gives the string.
    /// </summary>
    public const string TRACK_capture__semantics__semanticstime = "capture.semantics.semanticstime";
    public const string TRACK_capture__semantics__airgroundloops = "capture.semantics.airgroundloops";
	public const string TRACK_capture__semantics__unresolvedautofills = "capture.semantics.unresolvedautofills";
	/// <summary>
	/// The four capture.camera keys follow the same rule: the camera segment sits between the
	/// double underscores in each name.
	/// </summary>
	public const string TRACK_capture__camera__capturetime = "capture.camera.capturetime";
	public const string TRACK_capture__camera__analyzingcount = "capture.camera.analyzingcount";
	public const string TRACK_capture__camera__manualfocuscount = "capture.camera.manualfocuscount";
	public const string TRACK_capture__camera__autofocuscount = "capture.camera.autofocuscount";
	/// <summary>
	/// capture.preprocessing has two keys. Since these are const, their values are compiled into
	/// every referencing call site, so a changed string reaches other assemblies only after they
	/// are rebuilt.
	/// </summary>
	public const string TRACK_capture__preprocessing__preprocessingtime = "capture.preprocessing.preprocessingtime";
	public const string TRACK_capture__preprocessing__boundarysquaresmissed = "capture.preprocessing.boundarysquaresmissed";
	/// <summary>
	/// The capture.recognition pair closes the capture root; every key in it has exactly three
	/// segments.
	/// </summary>
	public const string TRACK_capture__recognition__recognitiontime = "capture.recognition.recognitiontime";
	public const string TRACK_capture__recognition__numberofunknowns = "capture.recognition.numberofunknowns";

    /// <summary>
    /// The ux_analysis root begins here. Its first segment keeps its own underscore, which is why
    /// every name in it starts TRACK_ux_analysis followed by a double underscore.
    /// </summary>
    public const string TRACK_ux_analysis__general__app_opened = "ux_analysis.general.app_opened";
    public const string TRACK_ux_analysis__general__level_abandonment = "ux_analysis.general.level_abandonment";
    /// <summary>
    /// The two ux_analysis.home keys differ only in their final segment, create_button_tapped
    /// versus play_button_tapped.
    /// </summary>
    public const string TRACK_ux_analysis__home__create_button_tapped = "ux_analysis.home.create_button_tapped";
    public const string TRACK_ux_analysis__home__play_button_tapped = "ux_analysis.home.play_button_tapped";
    /// <summary>
    /// ux_analysis.cloud holds a captured and a loaded key, both three segments deep.
    /// </summary>
    public const string TRACK_ux_analysis__cloud__cloud_image_captured = "ux_analysis.cloud.cloud_image_captured";
    public const string TRACK_ux_analysis__cloud__cloud_image_loaded = "ux_analysis.cloud.cloud_image_loaded";
    /// <summary>
    /// ux_analysis.account mixes depths: total_levels_created is three segments, while the login
    /// keys add a fourth segment, shown as a second double underscore in the name.
    /// </summary>
    public const string TRACK_ux_analysis__account__total_levels_created = "ux_analysis.account.total_levels_created";
    /// <summary>
    /// The four login outcomes, entered, complete, canceled and auto, share the prefix
    /// ux_analysis.account.login.
    /// </summary>
    public const string TRACK_ux_analysis__account__login__entered = "ux_analysis.account.login.entered";
    public const string TRACK_ux_analysis__account__login__complete = "ux_analysis.account.login.complete";
    public const string TRACK_ux_analysis__account__login__canceled = "ux_analysis.account.login.canceled";
    public const string TRACK_ux_analysis__account__login__auto = "ux_analysis.account.login.auto";
    /// <summary>
    /// Under account_creation, the keys split into a from branch with login and publish, and a
    /// result branch with created, canceled_underage and canceled.
    /// </summary>
    public const string TRACK_ux_analysis__account_creation__from__login = "ux_analysis.account_creation.from.login";
    public const string TRACK_ux_analysis__account_creation__from__publish = "ux_analysis.account_creation.from.publish";
    public const string TRACK_ux_analysis__account_creation__result__created = "ux_analysis.account_creation.result.created";
    public const string TRACK_ux_analysis__account_creation__result__canceled_underage = "ux_analysis.account_creation.result.canceled_underage";
    public const string TRACK_ux_analysis__account_creation__result__canceled = "ux_analysis.account_creation.result.canceled";
    /// <summary>
    /// ux_analysis.create keys are three segments deep, except the template pair below, which adds
    /// a fourth.
    /// </summary>
    public const string TRACK_ux_analysis__create__create_page_enter = "ux_analysis.create.create_page_enter";
    public const string TRACK_ux_analysis__create__create_exit = "ux_analysis.create.create_exit";
    public const string TRACK_ux_analysis__create__new_event = "ux_analysis.create.new_event";
    public const string TRACK_ux_analysis__create__sketch_button_tapped = "ux_analysis.create.sketch_button_tapped";
    public const string TRACK_ux_analysis__create__capture_button_tapped = "ux_analysis.create.capture_button_tapped";
    public const string TRACK_ux_analysis__create__from_template = "ux_analysis.create.from_template";
    /// <summary>
    /// The template subgroup has exactly two outcomes, selected and canceled.
    /// </summary>
    public const string TRACK_ux_analysis__create__template__selected = "ux_analysis.create.template.selected";
    public const string TRACK_ux_analysis__create__template__canceled = "ux_analysis.create.template.canceled";
    /// <summary>
    /// help has one from key, help.from.create, and nine action keys, one for each final segment
    /// from dismissed to about.
    /// </summary>
    public const string TRACK_ux_analysis__help__from__create = "ux_analysis.help.from.create";
    public const string TRACK_ux_analysis__help__action__dismissed = "ux_analysis.help.action.dismissed";
    public const string TRACK_ux_analysis__help__action__getting_started = "ux_analysis.help.action.getting_started";
    public const string TRACK_ux_analysis__help__action__draw_and_capture = "ux_analysis.help.action.draw_and_capture";
    public const string TRACK_ux_analysis__help__action__draw_in_app = "ux_analysis.help.action.draw_in_app";
    public const string TRACK_ux_analysis__help__action__sketch_guide = "ux_analysis.help.action.sketch_guide";
    public const string TRACK_ux_analysis__help__action__faq = "ux_analysis.help.action.faq";
    public const string TRACK_ux_analysis__help__action__videos = "ux_analysis.help.action.videos";
    public const string TRACK_ux_analysis__help__action__support = "ux_analysis.help.action.support";
    public const string TRACK_ux_analysis__help__action__about = "ux_analysis.help.action.about";
    /// <summary>
    /// The design root has four branches: save, edit, designer and test. Every key under it is four
    /// segments deep.
    /// </summary>
    public const string TRACK_ux_analysis__design__save__auto = "ux_analysis.design.save.auto";
    public const string TRACK_ux_analysis__design__save__clicked_first = "ux_analysis.design.save.clicked_first";
    public const string TRACK_ux_analysis__design__save__clicked_again = "ux_analysis.design.save.clicked_again";
    /// <summary>
    /// The two edit keys: a button tap and total_edit_design_time.
    /// </summary>
    public const string TRACK_ux_analysis__design__edit__reprint_button_tapped = "ux_analysis.design.edit.reprint_button_tapped";
    public const string TRACK_ux_analysis__design__edit__total_edit_design_time = "ux_analysis.design.edit.total_edit_design_time";
    /// <summary>
    /// The four designer keys end in powerup_assigned, enemy_added, hero_selected and theme_chosen.
    /// </summary>
    public const string TRACK_ux_analysis__design__designer__powerup_assigned = "ux_analysis.design.designer.powerup_assigned";
    public const string TRACK_ux_analysis__design__designer__enemy_added = "ux_analysis.design.designer.enemy_added";
    public const string TRACK_ux_analysis__design__designer__hero_selected = "ux_analysis.design.designer.hero_selected";
    public const string TRACK_ux_analysis__design__designer__theme_chosen = "ux_analysis.design.designer.theme_chosen";
    /// <summary>
    /// The two test keys close the design root.
    /// </summary>
    public const string TRACK_ux_analysis__design__test__place_hero_tapped = "ux_analysis.design.test.place_hero_tapped";
    public const string TRACK_ux_analysis__design__test__refresh_level_tapped = "ux_analysis.design.test.refresh_level_tapped";
    /// <summary>
    /// stories has a single key. story_flow has two, story_in_process and story_completed.
    /// </summary>
    public const string TRACK_ux_analysis__stories__theme_tapped = "ux_analysis.stories.theme_tapped";
    public const string TRACK_ux_analysis__story_flow__story_in_process = "ux_analysis.story_flow.story_in_process";
    public const string TRACK_ux_analysis__story_flow__story_completed = "ux_analysis.story_flow.story_completed";
    /// <summary>
    /// ux_analysis.arcade has one search key, four see_all keys and four level_tapped keys, one of
    /// each for the published, recent, featured and favorites lists.
    /// </summary>
    public const string TRACK_ux_analysis__arcade__search = "ux_analysis.arcade.search";
    public const string TRACK_ux_analysis__arcade__published_levels_see_all = "ux_analysis.arcade.published_levels_see_all";
    public const string TRACK_ux_analysis__arcade__recent_levels_see_all = "ux_analysis.arcade.recent_levels_see_all";
    public const string TRACK_ux_analysis__arcade__featured_see_all = "ux_analysis.arcade.featured_see_all";
    public const string TRACK_ux_analysis__arcade__favorites_see_all = "ux_analysis.arcade.favorites_see_all";
    public const string TRACK_ux_analysis__arcade__favorite_level_tapped = "ux_analysis.arcade.favorite_level_tapped";
    public const string TRACK_ux_analysis__arcade__featured_level_tapped = "ux_analysis.arcade.featured_level_tapped";
    public const string TRACK_ux_analysis__arcade__recent_level_tapped = "ux_analysis.arcade.recent_level_tapped";
    public const string TRACK_ux_analysis__arcade__published_level_tapped = "ux_analysis.arcade.published_level_tapped";
    /// <summary>
    /// submit_to_arcade repeats its own segment inside the last one, as in
    /// submit_to_arcade.submit_to_arcade_yes, and this repetition carries into the constant names.
    /// </summary>
    public const string TRACK_ux_analysis__submit_to_arcade__submit_to_arcade_enter = "ux_analysis.submit_to_arcade.submit_to_arcade_enter";
    public const string TRACK_ux_analysis__submit_to_arcade__submit_to_arcade_no = "ux_analysis.submit_to_arcade.submit_to_arcade_no";
    public const string TRACK_ux_analysis__submit_to_arcade__submit_to_arcade_yes = "ux_analysis.submit_to_arcade.submit_to_arcade_yes";
    /// <summary>
    /// share_level has an enter and an exit key.
    /// </summary>
    public const string TRACK_ux_analysis__share_level__share_level_enter = "ux_analysis.share_level.share_level_enter";
    public const string TRACK_ux_analysis__share_level__share_level_exit = "ux_analysis.share_level.share_level_exit";
    /// <summary>
    /// level_details keys are three segments deep, apart from the delete trio, which adds a fourth.
    /// </summary>
    public const string TRACK_ux_analysis__level_details__level_edit_tapped = "ux_analysis.level_details.level_edit_tapped";
    public const string TRACK_ux_analysis__level_details__submit_no_acct = "ux_analysis.level_details.submit_no_acct";
    public const string TRACK_ux_analysis__level_details__submit_no_acct_cancel = "ux_analysis.level_details.submit_no_acct_cancel";
    public const string TRACK_ux_analysis__level_details__submit_no_acct_create = "ux_analysis.level_details.submit_no_acct_create";
    public const string TRACK_ux_analysis__level_details__level_unpublish = "ux_analysis.level_details.level_unpublish";
    public const string TRACK_ux_analysis__level_details__level_download_no_play = "ux_analysis.level_details.level_download_no_play";
    public const string TRACK_ux_analysis__level_details__level_download = "ux_analysis.level_details.level_download";
    public const string TRACK_ux_analysis__level_details__level_detail_exit = "ux_analysis.level_details.level_detail_exit";
    /// <summary>
    /// Delete goes through three keys: enter, confirm and cancel.
    /// </summary>
    public const string TRACK_ux_analysis__level_details__delete__enter = "ux_analysis.level_details.delete.enter";
    public const string TRACK_ux_analysis__level_details__delete__confirm = "ux_analysis.level_details.delete.confirm";
    public const string TRACK_ux_analysis__level_details__delete__cancel = "ux_analysis.level_details.delete.cancel";
    public const string TRACK_ux_analysis__level_details__play_tapped = "ux_analysis.level_details.play_tapped";
    /// <summary>
    /// The like and unlike keys come in pairs for each source: from_details, from_arcade and
    /// from_level_end. That gives six keys, each four segments deep.
    /// </summary>
    public const string TRACK_ux_analysis__level__like__from_details = "ux_analysis.level.like.from_details";
    public const string TRACK_ux_analysis__level__unlike__from_details = "ux_analysis.level.unlike.from_details";
    public const string TRACK_ux_analysis__level__like__from_arcade = "ux_analysis.level.like.from_arcade";
    public const string TRACK_ux_analysis__level__unlike__from_arcade = "ux_analysis.level.unlike.from_arcade";
    public const string TRACK_ux_analysis__level__like__from_level_end = "ux_analysis.level.like.from_level_end";
    public const string TRACK_ux_analysis__level__unlike__from_level_end = "ux_analysis.level.unlike.from_level_end";
    /// <summary>
    /// The session keys all end in a time segment, with the area named in the segment before it,
    /// e.g. ux_analysis.session.app.time.
    /// </summary>
    public const string TRACK_ux_analysis__session__play_my_level__time = "ux_analysis.session.play_my_level.time";
    public const string TRACK_ux_analysis__session__play_arcade_level__time = "ux_analysis.session.play_arcade_level.time";
    public const string TRACK_ux_analysis__session__capture__time = "ux_analysis.session.capture.time";
    public const string TRACK_ux_analysis__session__design_overall__time = "ux_analysis.session.design_overall.time";
    public const string TRACK_ux_analysis__session__draw_in_app__time = "ux_analysis.session.draw_in_app.time";
    public const string TRACK_ux_analysis__session__designer__time = "ux_analysis.session.designer.time";
    public const string TRACK_ux_analysis__session__test__time = "ux_analysis.session.test.time";
    public const string TRACK_ux_analysis__session__arcade__time = "ux_analysis.session.arcade.time";
    public const string TRACK_ux_analysis__session__app__time = "ux_analysis.session.app.time";
    /// <summary>
    /// ux_analysis.play holds three-segment button keys, the leaderboard keys, and the endgame pair
    /// won and lost.
    /// </summary>
    public const string TRACK_ux_analysis__play__level_restart_tapped = "ux_analysis.play.level_restart_tapped";
    public const string TRACK_ux_analysis__play__replay_button_tapped = "ux_analysis.play.replay_button_tapped";
    public const string TRACK_ux_analysis__play__next_level_tapped = "ux_analysis.play.next_level_tapped";
    public const string TRACK_ux_analysis__play__quit_tapped = "ux_analysis.play.quit_tapped";
    public const string TRACK_ux_analysis__play__leaderboard_yes = "ux_analysis.play.leaderboard_yes";
    public const string TRACK_ux_analysis__play__leaderboard_no = "ux_analysis.play.leaderboard_no";
    /// <summary>
    /// leaderboard_no_acct adds a fourth segment for create, enter and cancel, unlike the
    /// three-segment leaderboard_yes and leaderboard_no.
    /// </summary>
    public const string TRACK_ux_analysis__play__leaderboard_no_acct__create = "ux_analysis.play.leaderboard_no_acct.create";
    public const string TRACK_ux_analysis__play__leaderboard_no_acct__enter = "ux_analysis.play.leaderboard_no_acct.enter";
    public const string TRACK_ux_analysis__play__leaderboard_no_acct__cancel = "ux_analysis.play.leaderboard_no_acct.cancel";
    public const string TRACK_ux_analysis__play__endgame__won = "ux_analysis.play.endgame.won";
    public const string TRACK_ux_analysis__play__endgame__lost = "ux_analysis.play.endgame.lost";
    public const string TRACK_ux_analysis__play__controller_used = "ux_analysis.play.controller_used";
    /// <summary>
    /// The two device keys, hardware and os, end the list.
    /// </summary>
    public const string TRACK_ux_analysis__device__hardware = "ux_analysis.device.hardware";
    public const string TRACK_ux_analysis__device__os = "ux_analysis.device.os";

    /// <summary>
    /// Both the OSX and the Windows editor platforms fall into one shared case. Every built player
    /// platform takes the default branch.
    /// </summary>
    public static void EventTimerStart(string eventName)
    {
        switch (Application.platform)
        {
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.WindowsEditor:
                break;
            default:
            break;
        }
    }

    /// <summary>
    /// Uses the same platform split as EventTimerStart.
    /// </summary>
    public static void EventTimerStop(string eventName)
    {
        switch (Application.platform)
        {
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.WindowsEditor:
                break;
            default:
            break;
        }
    }

    /// <summary>
    /// Takes an int value alongside the key and uses the same editor-versus-player split as the two
    /// timer methods.
    /// </summary>
    public static void EventLogInt(string eventName, int value)
    {
        switch (Application.platform)
        {
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.WindowsEditor:
                break;
            default:
            break;
        }
    }
}
