using AutoMapper;
using DeepSoundClient.Classes.Global;
using DeepSoundDesktop.Helpers.Model.FodyClasses;

namespace DeepSoundDesktop.Helpers
{
    public static class ClassMapper
    {
        public static IMapper Mapper { get; private set; }

        /// <summary>
        ///     Song of a list → the client's track (what the main window shows), and the client's
        ///     track (a feed item's TrackData) → song of a list.
        /// </summary>
        public static void SetMappers()
        {
            var configuration = new MapperConfiguration(cfg =>
            {
                cfg.AllowNullCollections = true;
                cfg.CreateMap<SongDataClass, SoundDataObject>();
                cfg.CreateMap<SoundDataObject, SongDataClass>();
            });

            Mapper = configuration.CreateMapper();
        }
    }
}
