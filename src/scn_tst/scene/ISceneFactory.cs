/*
 * Contract that turns a scene name of any type into a scene.
 */
namespace scn_tst.scene {
    public interface ISceneFactory<SceneName> {
        SceneBase create(SceneName n);
    }
}
