/* Stand-in media player for the tests: a small GObject type implementing the ClutterMedia
 * interface, since no served package implements it (clutter-gst 3.0 no longer does). It plays
 * nothing; it keeps the interface's state and works from its input: a uri of a readable file
 * loads it (a WAV file's header gives the duration), a uri it can't open emits error, and
 * progress reaching 1.0 while playing stops playing and emits eos.
 * Built by tests/ClutterTests.csproj with gcc and `pkg-config clutter-1.0`. */

#include <string.h>
#include <clutter/clutter.h>

typedef struct {
  GObject parent;
  gchar *uri, *subtitle_uri, *subtitle_font_name;
  gboolean playing, can_seek;
  gdouble progress, audio_volume, buffer_fill, duration;
} StubMedia;

typedef struct {
  GObjectClass parent_class;
} StubMediaClass;

enum {
  PROP_0, PROP_URI, PROP_PLAYING, PROP_PROGRESS, PROP_SUBTITLE_URI, PROP_SUBTITLE_FONT_NAME,
  PROP_AUDIO_VOLUME, PROP_CAN_SEEK, PROP_BUFFER_FILL, PROP_DURATION
};

static void stub_media_iface_init (ClutterMediaIface *iface) {}

G_DEFINE_TYPE_WITH_CODE (StubMedia, stub_media, G_TYPE_OBJECT,
                         G_IMPLEMENT_INTERFACE (CLUTTER_TYPE_MEDIA, stub_media_iface_init))

static guint32
read_le32 (const guchar *p)
{
  return p[0] | (p[1] << 8) | (p[2] << 16) | ((guint32) p[3] << 24);
}

/* Seconds of sound in a RIFF WAVE file: the data chunk's size over the fmt chunk's byte rate;
 * 0 for any other file. */
static gdouble
wav_duration (const guchar *data, gsize length)
{
  guint32 byte_rate = 0, data_size = 0;
  gsize pos = 12;

  if (length < 12 || memcmp (data, "RIFF", 4) != 0 || memcmp (data + 8, "WAVE", 4) != 0)
    return 0;
  while (pos + 8 <= length)
    {
      guint32 size = read_le32 (data + pos + 4);

      if (memcmp (data + pos, "fmt ", 4) == 0 && pos + 16 <= length)
        byte_rate = read_le32 (data + pos + 16);
      else if (memcmp (data + pos, "data", 4) == 0)
        data_size = size;
      pos += 8 + size + (size & 1);
    }
  return byte_rate > 0 ? (gdouble) data_size / byte_rate : 0;
}

static void
stub_media_load (StubMedia *self, const gchar *uri)
{
  GError *error = NULL;
  gchar *filename, *contents = NULL;
  gsize length = 0;

  g_free (self->uri);
  self->uri = g_strdup (uri);
  self->can_seek = FALSE;
  self->buffer_fill = self->duration = 0;

  filename = uri != NULL ? g_filename_from_uri (uri, NULL, &error) : NULL;
  if (filename != NULL && g_file_get_contents (filename, &contents, &length, &error))
    {
      self->can_seek = TRUE;
      self->buffer_fill = 1.0;
      self->duration = wav_duration ((const guchar *) contents, length);
    }
  g_free (filename);
  g_free (contents);

  g_object_notify (G_OBJECT (self), "can-seek");
  g_object_notify (G_OBJECT (self), "buffer-fill");
  g_object_notify (G_OBJECT (self), "duration");
  if (error != NULL)
    {
      g_signal_emit_by_name (self, "error", error);
      g_error_free (error);
    }
}

static void
stub_media_set_property (GObject *object, guint prop_id, const GValue *value, GParamSpec *pspec)
{
  StubMedia *self = (StubMedia *) object;

  switch (prop_id)
    {
    case PROP_URI:
      stub_media_load (self, g_value_get_string (value));
      break;
    case PROP_PLAYING:
      self->playing = g_value_get_boolean (value);
      break;
    case PROP_PROGRESS:
      self->progress = g_value_get_double (value);
      if (self->progress >= 1.0 && self->playing)
        {
          self->playing = FALSE;
          g_object_notify (object, "playing");
          g_signal_emit_by_name (self, "eos");
        }
      break;
    case PROP_SUBTITLE_URI:
      g_free (self->subtitle_uri);
      self->subtitle_uri = g_value_dup_string (value);
      break;
    case PROP_SUBTITLE_FONT_NAME:
      g_free (self->subtitle_font_name);
      self->subtitle_font_name = g_value_dup_string (value);
      break;
    case PROP_AUDIO_VOLUME:
      self->audio_volume = g_value_get_double (value);
      break;
    default:
      G_OBJECT_WARN_INVALID_PROPERTY_ID (object, prop_id, pspec);
    }
}

static void
stub_media_get_property (GObject *object, guint prop_id, GValue *value, GParamSpec *pspec)
{
  StubMedia *self = (StubMedia *) object;

  switch (prop_id)
    {
    case PROP_URI: g_value_set_string (value, self->uri); break;
    case PROP_PLAYING: g_value_set_boolean (value, self->playing); break;
    case PROP_PROGRESS: g_value_set_double (value, self->progress); break;
    case PROP_SUBTITLE_URI: g_value_set_string (value, self->subtitle_uri); break;
    case PROP_SUBTITLE_FONT_NAME: g_value_set_string (value, self->subtitle_font_name); break;
    case PROP_AUDIO_VOLUME: g_value_set_double (value, self->audio_volume); break;
    case PROP_CAN_SEEK: g_value_set_boolean (value, self->can_seek); break;
    case PROP_BUFFER_FILL: g_value_set_double (value, self->buffer_fill); break;
    case PROP_DURATION: g_value_set_double (value, self->duration); break;
    default: G_OBJECT_WARN_INVALID_PROPERTY_ID (object, prop_id, pspec);
    }
}

static void
stub_media_finalize (GObject *object)
{
  StubMedia *self = (StubMedia *) object;

  g_free (self->uri);
  g_free (self->subtitle_uri);
  g_free (self->subtitle_font_name);
  G_OBJECT_CLASS (stub_media_parent_class)->finalize (object);
}

static void
stub_media_class_init (StubMediaClass *klass)
{
  GObjectClass *object_class = G_OBJECT_CLASS (klass);

  object_class->set_property = stub_media_set_property;
  object_class->get_property = stub_media_get_property;
  object_class->finalize = stub_media_finalize;
  g_object_class_override_property (object_class, PROP_URI, "uri");
  g_object_class_override_property (object_class, PROP_PLAYING, "playing");
  g_object_class_override_property (object_class, PROP_PROGRESS, "progress");
  g_object_class_override_property (object_class, PROP_SUBTITLE_URI, "subtitle-uri");
  g_object_class_override_property (object_class, PROP_SUBTITLE_FONT_NAME, "subtitle-font-name");
  g_object_class_override_property (object_class, PROP_AUDIO_VOLUME, "audio-volume");
  g_object_class_override_property (object_class, PROP_CAN_SEEK, "can-seek");
  g_object_class_override_property (object_class, PROP_BUFFER_FILL, "buffer-fill");
  g_object_class_override_property (object_class, PROP_DURATION, "duration");
}

static void
stub_media_init (StubMedia *self)
{
  self->audio_volume = 1.0;
}

GObject *
stub_media_new (void)
{
  return g_object_new (stub_media_get_type (), NULL);
}
