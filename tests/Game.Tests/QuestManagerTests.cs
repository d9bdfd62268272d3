/*
 * Builds a QuestManager from two quest definitions, each with one objective keyed by verb and
 * noun. Every listener event is recorded as its type and quest name. perform updates the
 * objectives whose verb and noun match, either setting or adding to the counter. A quest
 * completes, with one event, when a call brings its counter to target. The state is read back from
 * the TestScene persistence under player_data.quests. sync loads saved progress without events,
 * and a reset marker clears it.
 */
using System.Collections.Generic;
using LitJson;
using Xunit;

public class QuestManagerTests
{
	const string Definitions = "{" +
		"\"have_3_stars\":{\"questType\":\"trophy\",\"name\":\"Stars\",\"description\":\"\",\"assetPath\":\"a.png\",\"assetSize\":[1,1],\"objectives\":{\"obj_1\":{\"verb\":\"have\",\"noun\":\"star\",\"target\":3}}}," +
		"\"save_two\":{\"questType\":\"trophy\",\"name\":\"Two\",\"description\":\"\",\"assetPath\":\"b.png\",\"assetSize\":[1,1],\"objectives\":{\"obj_1\":{\"verb\":\"save\",\"noun\":\"wuzzit\",\"target\":2}}}}";

	QuestManager _quests;
	List<string> _events = new List<string>();

	public QuestManagerTests()
	{
		// Gives Game.instance the persistence that the manager saves into and Saved reads from.
		TestScene.Build();
		_quests = new QuestManager(JsonMapper.ToObject(Definitions));
		_quests.addListener((eventType, quest) => _events.Add(eventType + " " + quest.data["name"]));
	}

	JsonData Saved(string questID)
	{
		return Game.instance.persistence.getData("player_data")["quests"][questID];
	}

	[Fact]
	public void MatchingPerformCompletesOnceAndSaves()
	{
		// Assign 2 is below the target of 3, so no event fires.
		_quests.perform("have", "star", 2, QuestManager.Quest.UpdateType.Assign);
		Assert.Empty(_events);

		_quests.perform("have", "star", 3, QuestManager.Quest.UpdateType.Assign);
		Assert.Equal(new[] { "complete Stars" }, _events);
		Assert.True(_quests.getQuest("have_3_stars").completed);

		// The quest is already complete. Assigning 4 updates the saved counter but fires no second
		// event.
		_quests.perform("have", "star", 4, QuestManager.Quest.UpdateType.Assign);
		Assert.Single(_events);
		Assert.Equal("true", Saved("have_3_stars")["completed"].ToString());
		Assert.Equal("4", Saved("have_3_stars")["objectives"]["obj_1"]["current"].ToString());
		Assert.Equal("false", Saved("save_two")["completed"].ToString());
	}

	[Fact]
	public void OnlyAQuestThatTheCallUpdatesCompletes()
	{
		// A platform save can hold a counter at its target on a quest that isn't completed.
		_quests.sync(JsonMapper.ToObject("{\"save_two\":{\"completed\":\"false\",\"accepted\":\"true\",\"objectives\":{\"obj_1\":{\"current\":2}}}}"));
		// save_two's synced counter already equals its target of 2. A have/star call does not
		// touch it, so it stays open.
		_quests.perform("have", "star", 1, QuestManager.Quest.UpdateType.Assign);
		Assert.Empty(_events);
		Assert.False(_quests.getQuest("save_two").completed);
	}

	[Fact]
	public void IncrementAddsAndAssignSets()
	{
		_quests.perform("save", "wuzzit", 1, QuestManager.Quest.UpdateType.Increment);
		_quests.perform("have", "star", 2, QuestManager.Quest.UpdateType.Assign);
		// Assign replaced 2 with 1, while Increment took 0 to 1. The second Increment below
		// reaches the target of 2.
		_quests.perform("have", "star", 1, QuestManager.Quest.UpdateType.Assign);
		Assert.Equal("1", Saved("save_two")["objectives"]["obj_1"]["current"].ToString());
		Assert.Equal("1", Saved("have_3_stars")["objectives"]["obj_1"]["current"].ToString());

		_quests.perform("save", "wuzzit", 1, QuestManager.Quest.UpdateType.Increment);
		Assert.Equal(new[] { "complete Two" }, _events);
	}

	[Fact]
	public void SavedProgressSyncsBackWithoutEventsAndResetMarkerClears()
	{
		_quests.perform("have", "star", 3, QuestManager.Quest.UpdateType.Assign);
		_quests.perform("save", "wuzzit", 1, QuestManager.Quest.UpdateType.Increment);
		_events.Clear();

		// A restart: a new manager, synced by Persistence from the saved player_data.quests.
		_quests = new QuestManager(JsonMapper.ToObject(Definitions));
		// The new manager and a SoundManager are set on Game.instance before the sync, which reads
		// the saved quests into them.
		_quests.addListener((eventType, quest) => _events.Add(eventType + " " + quest.data["name"]));
		Game.instance.questManager = _quests;
		Game.instance.soundManager = new SoundManager();
		Game.instance.persistence.syncGameStateFromPersistence();
		Assert.True(_quests.getQuest("have_3_stars").completed);
		Assert.False(_quests.getQuest("save_two").completed);
		Assert.Empty(_events);

		// save_two resumes from its synced counter of 1, so one more Increment completes it.
		_quests.perform("save", "wuzzit", 1, QuestManager.Quest.UpdateType.Increment);
		Assert.Equal(new[] { "complete Two" }, _events);

		_quests.sync(JsonMapper.ToObject("{\"reset\":\"true\"}"));
		Assert.False(_quests.getQuest("have_3_stars").completed);
		Assert.False(_quests.getQuest("save_two").completed);
	}
}
