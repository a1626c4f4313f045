/*
 * Checks the pool's lifecycle on one prefab: GetToUse returns an active instance under the given
 * parent, GetUsing finds one in use by instance id, and DiscardByKey or Discard deactivates it.
 * The next GetToUse returns that same object, so after two discards and reuses the parent still
 * holds two children.
 */
using Brivavan;
using UnityEngine;
using Xunit;

public class PoolTests : Play {
	[Fact]
	public void APoolReusesWhatWasDiscardedAndMakesMoreWhenAllAreInUse() {
		var prefab = EngineLoop.MakePrefab(new GameObject("fx"));
		prefab.AddComponent<SpriteRenderer>();
		var parent = new GameObject("pool");
		var pool = new AutoMonoPool(prefab, parent);
		var a = pool.GetToUse<SpriteRenderer>(true);
		var b = pool.GetToUse<SpriteRenderer>(true);
		Assert.NotSame(a.gameObject, b.gameObject);
		Assert.Same(parent.transform, a.transform.parent);
		Assert.True(a.gameObject.activeSelf);
		Assert.Same(b, pool.GetUsing<SpriteRenderer>(b.gameObject.GetInstanceID()));
		pool.DiscardByKey(a.gameObject.GetInstanceID());
		Assert.False(a.gameObject.activeSelf);
		Assert.Same(a, pool.GetToUse<SpriteRenderer>(true));
		pool.Discard(b.gameObject);
		Assert.Same(b, pool.GetToUse<SpriteRenderer>(true));
		Assert.Equal(2, parent.transform.childCount);
	}
}
