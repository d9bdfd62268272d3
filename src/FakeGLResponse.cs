/*
 * Supplies canned JSON text in place of replies from the learning platform. GLJSClient.getUserInfo
 * hands getFakeUserData to onGetUserInfoSuccess, which parses it with JsonMapper and reads its
 * "id" field, while getGameData passes getFakeServerBlob straight to the caller's success callback
 * without parsing it. Both methods are static, keep no state and return a fixed literal, so each
 * call gives the same text.
 */
using LitJson;


public class FakeGLResponse {

	/// <summary>
	/// The constructor does nothing; both methods are static, so callers never need an instance.
	/// </summary>
	public FakeGLResponse() {
	
	}
	

	/// <summary>
	/// The result must stay a JSON object with an "id" field, because onGetUserInfoSuccess copies
	/// that field into GLJSClient.userID and into the user_id entry of the logged_in event it logs.
	/// </summary>
	public static string getFakeUserData() {
		string fakeData = "{\"id\":7316,\"username\":\"teacher@school.example\",\"firstName\":\"Alex\",\"lastName\":\"Sample\",\"email\":\"teacher@school.example\",\"role\":\"instructor\",\"type\":null,\"institution\":null,\"collectTelemetry\":false,\"enabled\":true,\"loginType\":\"tallarexv2\",\"ftue\":4,\"standards\":\"CCSS\",\"permits\":{\"nav\":{\"dashboard\":true,\"games\":true,\"courses\":true,\"reports\":true,\"support\":true,\"parser\":false}},\"licenseId\":607,\"licenseOwnerId\":7316,\"licenseStatus\":\"active\",\"paymentType\":\"credit-card\",\"isTrial\":true,\"expirationDate\":\"2016-03-27T05:38:26.000Z\"}";
		return fakeData;
	}
	
	/// <summary>
	/// The blob has three top-level objects, report_data, level_data and player_data; GLJSClient
	/// does not parse it, so its shape matters only to whatever the getGameData callback does with
	/// it.
	/// </summary>
	public static string getFakeServerBlob() {
		// Inside player_data.quests the completed and accepted flags are the strings "true" and
		// "false", not JSON booleans, so code reading this blob has to compare them as text.
		string fakeData = "{\"report_data\":{\"so5\":{\"shoutout_counter\":1},\"so1\":{\"shoutout_counter\":1},\"wo1\":{\"watchout_counter\":0,\"mult_negative_rot_count\":65,\"negative_rot_count\":40},\"so4\":{\"shoutout_counter\":1},\"a5\":{\"achievement_counter\":0},\"a6\":{\"achievement_counter\":1},\"wo4\":{\"watchout_counter\":3},\"a2\":{\"achievement_counter\":1},\"a1\":{\"achievement_counter\":0},\"so3\":{\"shoutout_counter\":1},\"so7\":{\"shoutout_counter\":0},\"wo3\":{\"watchout_counter\":0},\"so2\":{\"shoutout_counter\":1},\"so6\":{\"shoutout_counter\":1},\"wo2\":{\"watchout_counter\":0,\"multiple_rot_count\":187},\"a4\":{\"achievement_counter\":1},\"a3\":{\"achievement_counter\":0}},\"level_data\":{\"stage_1\":{\"1\":{\"stars\":3,\"score\":1000,\"moves\":1},\"unlockedLevel\":2}},\"player_data\":{\"soundOn\":true,\"needsFTUE\":false,\"quests\":{\"trophy_pickup_1\":{\"completed\":\"false\",\"accepted\":\"true\",\"objectives\":{\"obj_1\":{\"current\":1}}},\"complete_every_level\":{\"completed\":\"false\",\"objectives\":{\"obj_1\":{\"current\":1}},\"accepted\":\"true\"},\"trophy_pickup_9\":{\"completed\":\"false\",\"accepted\":\"true\",\"objectives\":{\"obj_1\":{\"current\":1}}},\"have_50_stars\":{\"completed\":\"false\",\"objectives\":{\"obj_1\":{\"current\":3}},\"accepted\":\"true\"},\"trophy_pickup_6\":{\"completed\":\"false\",\"accepted\":\"true\",\"objectives\":{\"obj_1\":{\"current\":1}}},\"complete_botany_lab\":{\"completed\":\"false\",\"objectives\":{\"obj_1\":{\"current\":1}},\"accepted\":\"true\"},\"trophy_pickup_2\":{\"completed\":\"false\",\"accepted\":\"true\",\"objectives\":{\"obj_1\":{\"current\":1}}},\"have_25_stars\":{\"completed\":\"false\",\"accepted\":\"true\",\"objectives\":{\"obj_1\":{\"current\":3}}},\"trophy_pickup_5\":{\"completed\":\"false\",\"accepted\":\"true\",\"objectives\":{\"obj_1\":{\"current\":1}}},\"complete_tech_lab\":{\"completed\":\"false\",\"objectives\":{\"obj_1\":{\"current\":1}},\"accepted\":\"true\"},\"trophy_pickup_8\":{\"completed\":\"false\",\"objectives\":{\"obj_1\":{\"current\":1}},\"accepted\":\"true\"},\"trophy_pickup_3\":{\"completed\":\"false\",\"objectives\":{\"obj_1\":{\"current\":3}},\"accepted\":\"true\"},\"collect_special_item\":{\"completed\":\"false\",\"accepted\":\"true\",\"objectives\":{\"obj_1\":{\"current\":3}}},\"save_first_wuzzit\":{\"completed\":\"true\",\"accepted\":\"true\",\"objectives\":{\"obj_1\":{\"current\":4}}},\"complete_invention_room\":{\"completed\":\"false\",\"accepted\":\"true\",\"objectives\":{\"obj_1\":{\"current\":1}}},\"have_75_stars\":{\"completed\":\"false\",\"objectives\":{\"obj_1\":{\"current\":3}},\"accepted\":\"true\"},\"trophy_pickup_4\":{\"completed\":\"false\",\"accepted\":\"true\",\"objectives\":{\"obj_1\":{\"current\":1}}},\"trophy_pickup_7\":{\"completed\":\"false\",\"objectives\":{\"obj_1\":{\"current\":1}},\"accepted\":\"true\"}},\"musicOn\":false}}";
		return fakeData;
	}
}
