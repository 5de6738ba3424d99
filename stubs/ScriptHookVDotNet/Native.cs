// Stand-in for the script host's native calls (GTA.Native) and its vector type (GTA.Math): only the
// natives that the script calls, each acting on the game stand-in's state.

namespace GTA.Native
{
    public enum Hash { SET_PLAYER_MODEL, SET_PED_DEFAULT_COMPONENT_VARIATION, IS_PLAYER_BEING_ARRESTED }

    public static class Function
    {
        public static void Call(Hash hash, params object[] args) => Call<object>(hash, args);

        public static T Call<T>(Hash hash, params object[] args)
        {
            switch (hash)
            {
                case Hash.SET_PLAYER_MODEL:
                    ((Player)args[0]).SetModel(new Model((int)args[1]));
                    break;
                case Hash.SET_PED_DEFAULT_COMPONENT_VARIATION:
                    ((Ped)Entity.All[(int)args[0]]).HasDefaultComponentVariation = true;
                    break;
                case Hash.IS_PLAYER_BEING_ARRESTED:
                    return (T)(object)Game.Player.IsBeingArrested;
            }
            return default(T);
        }
    }
}

namespace GTA.Math
{
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
