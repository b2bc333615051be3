namespace SydaVio
{
    // Values of CharacterEntity.characterClass: 0 the pilot on foot, 1 a mech, 2 and up a mech built from details
    // (MechMakerComponent). The dialogue code leaves the rage bar alone for Tank, the class that shows none.
    public static class CharacterClass
    {
        /// <summary>
        /// human, Hero and Tank all equal 0, so a test for any one of them matches the other two.
        /// </summary>
        public const int human = 0;
        public const int Hero = 0;
        public const int Tank = 0;
        public const int TECH = 2;
    }
}
