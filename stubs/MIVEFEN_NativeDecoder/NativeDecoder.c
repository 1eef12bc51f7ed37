/*
 * Stand-in for the native decoder library MIVEFEN_NativeDecoder that src/MIVEFEN/NativeDecoder.cs
 * calls. It is not the real media engine: it reads uncompressed YUV4MPEG2 (4:2:0) video and the
 * length of a PCM WAV file, keeps a playback clock, and converts the frame for the playback time
 * into the texture it is handed. Spatial audio and the control connection are not rebuilt: it keeps
 * what it is told of them. It acts on one decoder, and prints a line for each call that changes it.
 */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

typedef struct { float x, y, z; } TBVector3;

enum { kDecoding = 0, kNoFrame = 1 };              /* MIVEFEN.DecodingState */
enum { kMaster = 0, kSlave = 1, kRemote = 2 };     /* NativeDecoder.DecoderType */
static const char *modes[] = { "master", "client", "remote" };

static FILE          *video_;
static unsigned char *frame_, *texture_;
static int            width_, height_, frames_, lastFrame_ = -1, playing_, audioLoaded_;
static long           header_, frameSize_;
static double         fps_, audioMs_, position_, clock_;
static float          orientation_[4], vectors_[6];
static char           host_[256];
static unsigned short port_;

static void say(const char *format, ...)
{
	va_list args;
	va_start(args, format);
	printf("decoder: ");
	vprintf(format, args);
	printf("\n");
	fflush(stdout);
	va_end(args);
}

static double now(void)
{
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	return t.tv_sec + t.tv_nsec / 1e9;
}

static double duration(void)
{
	return video_ ? frames_ / fps_ : audioMs_ / 1000.0;
}

/* Runs the playback clock while playing; it stops at the end. */
static double position(void)
{
	double t = now();
	if (playing_)
		position_ += t - clock_;
	clock_ = t;
	if (position_ >= duration())
	{
		position_ = duration();
		playing_  = 0;
	}
	return position_;
}

static unsigned le32(const unsigned char *p)
{
	return p[0] | p[1] << 8 | p[2] << 16 | (unsigned)p[3] << 24;
}

/* Header "YUV4MPEG2 W.. H.. F num:den ..."; every frame is "FRAME\n" and the Y, U and V planes. */
static int openVideo(const char *path)
{
	char line[512];
	int  num = 0, den = 0;
	if ((video_ = fopen(path, "rb")) == NULL || fgets(line, sizeof line, video_) == NULL || strncmp(line, "YUV4MPEG2 ", 10) != 0)
		return 0;
	for (char *tag = strtok(line + 10, " \n"); tag; tag = strtok(NULL, " \n"))
	{
		if (*tag == 'W')
			width_ = atoi(tag + 1);
		else if (*tag == 'H')
			height_ = atoi(tag + 1);
		else if (*tag == 'F')
			sscanf(tag + 1, "%d:%d", &num, &den);
		else if (*tag == 'C' && strncmp(tag, "C420", 4) != 0)
			return 0;
	}
	if (width_ <= 0 || height_ <= 0 || num <= 0 || den <= 0)
		return 0;
	fps_       = (double)num / den;
	frameSize_ = (long)width_ * height_ + 2L * ((width_ + 1) / 2) * ((height_ + 1) / 2);
	header_    = ftell(video_);
	fseek(video_, 0, SEEK_END);
	frames_    = (int)((ftell(video_) - header_) / (frameSize_ + 6));
	frame_     = malloc(frameSize_);
	return frames_ > 0 && frame_ != NULL;
}

/* RIFF WAVE: the byte rate from the "fmt " chunk and the length from the "data" chunk's size. */
static int openAudio(const char *path)
{
	FILE         *file = fopen(path, "rb");
	unsigned char head[16];
	unsigned      byteRate = 0;
	int           ok = file && fread(head, 1, 12, file) == 12 && !memcmp(head, "RIFF", 4) && !memcmp(head + 8, "WAVE", 4);
	while (ok && !audioLoaded_ && fread(head, 1, 8, file) == 8)
	{
		unsigned size = le32(head + 4);
		if (!memcmp(head, "fmt ", 4) && size >= 16 && fread(head, 1, 16, file) == 16)
		{
			byteRate = le32(head + 8);
			size    -= 16;
		}
		else if (!memcmp(head, "data", 4) && byteRate > 0)
		{
			audioMs_     = size * 1000.0 / byteRate;
			audioLoaded_ = 1;
		}
		fseek(file, size + (size & 1), SEEK_CUR);
	}
	if (file)
		fclose(file);
	return audioLoaded_;
}

static void closeAll(void)
{
	if (video_)
		fclose(video_);
	free(frame_);
	video_    = NULL;
	frame_    = texture_ = NULL;
	width_    = height_ = frames_ = playing_ = audioLoaded_ = 0;
	audioMs_  = position_ = 0;
	lastFrame_ = -1;
}

/* Converts the frame for the playback time from YUV 4:2:0 to RGBA in the texture. */
static void onRenderEvent(int eventId)
{
	int frame = (int)(position() * fps_), chromaWidth = (width_ + 1) / 2;
	(void)eventId;
	if (!video_ || !texture_ || frame >= frames_ || frame == lastFrame_)
		return;
	fseek(video_, header_ + frame * (frameSize_ + 6) + 6, SEEK_SET);
	if (fread(frame_, 1, frameSize_, video_) != (size_t)frameSize_)
		return;
	lastFrame_ = frame;
	unsigned char *u = frame_ + width_ * height_, *v = u + chromaWidth * ((height_ + 1) / 2);
	for (int y = 0; y < height_; y++)
		for (int x = 0; x < width_; x++)
		{
			double         luma = frame_[y * width_ + x], cb = u[y / 2 * chromaWidth + x / 2] - 128.0, cr = v[y / 2 * chromaWidth + x / 2] - 128.0;
			double         rgb[3] = { luma + 1.402 * cr, luma - 0.344136 * cb - 0.714136 * cr, luma + 1.772 * cb };
			unsigned char *pixel = texture_ + 4 * (y * width_ + x);
			for (int c = 0; c < 3; c++)
				pixel[c] = rgb[c] < 0 ? 0 : rgb[c] > 255 ? 255 : (unsigned char)(rgb[c] + 0.5);
			pixel[3] = 255;
		}
}

typedef void (*RenderEvent)(int eventId);

RenderEvent GetRenderEventFunc(void)
{
	return onRenderEvent;
}

void Decoder_setTexture(void *texture)
{
	if (texture != texture_)
		lastFrame_ = -1;
	texture_ = texture;
}

/* A path that does not exist is not opened; one that exists and can't be read fails the create.
 * Client-only mode takes its frames from the Y4M file named by MIVEFEN_CLIENT_VIDEO. */
int Decoder_create(const char *path, int type, const char *ffmpegPath, const char *audioPath, int formatHint)
{
	(void)ffmpegPath;
	closeAll();
	if (type == kSlave)
	{
		path      = getenv("MIVEFEN_CLIENT_VIDEO");
		audioPath = "";
		if (path == NULL)
		{
			say("create failed: client mode without MIVEFEN_CLIENT_VIDEO");
			return 0;
		}
	}
	const char *failed = *path && access(path, F_OK) == 0 && !openVideo(path) ? path
		: *audioPath && access(audioPath, F_OK) == 0 && !openAudio(audioPath) ? audioPath : NULL;
	if (failed || (!video_ && !audioLoaded_))
	{
		say("create failed: cannot read %s", failed ? failed : "any file");
		closeAll();
		return 0;
	}
	clock_ = now();
	say("create %s video %dx%d %d frames %.2f fps audio %.0f ms format %d", type >= 0 && type <= 2 ? modes[type] : "?",
		width_, height_, frames_, video_ ? fps_ : 0.0, audioMs_, formatHint);
	return 1;
}

void Decoder_destroy(void)
{
	closeAll();
	say("destroy");
}

int Decoder_getVideoWidth(void)
{
	return width_;
}

int Decoder_getVideoHeight(void)
{
	return height_;
}

int Decoder_play(void)
{
	position();
	playing_ = video_ || audioLoaded_;
	say("play at %.2f s", position_);
	return playing_;
}

int Decoder_pause(void)
{
	position();
	playing_ = 0;
	say("pause at %.2f s", position_);
	return 1;
}

int Decoder_seek(float newSeconds)
{
	position();
	position_ = newSeconds < 0 ? 0 : newSeconds > duration() ? duration() : newSeconds;
	say("seek to %.2f s", position_);
	return 1;
}

float Decoder_getDurationSeconds(void)
{
	return (float)duration();
}

float Decoder_getTimeSeconds(void)
{
	return (float)position();
}

float Decoder_getAudioAssetDurationMs(void)
{
	return (float)audioMs_;
}

int Decoder_getDecodingState(void)
{
	return video_ && position() < duration() ? kDecoding : kNoFrame;
}

void Decoder_setListenerOrientation(float x, float y, float z, float w)
{
	float values[4] = { x, y, z, w };
	if (memcmp(values, orientation_, sizeof values) == 0)
		return;
	memcpy(orientation_, values, sizeof values);
	say("listener orientation %.3f %.3f %.3f %.3f", x, y, z, w);
}

void Decoder_setListenerOrientationVectors(TBVector3 forward, TBVector3 up)
{
	float values[6] = { forward.x, forward.y, forward.z, up.x, up.y, up.z };
	if (memcmp(values, vectors_, sizeof values) == 0)
		return;
	memcpy(vectors_, values, sizeof values);
	say("listener forward %.3f %.3f %.3f up %.3f %.3f %.3f", forward.x, forward.y, forward.z, up.x, up.y, up.z);
}

void Decoder_setFocus(float focusSize, float offFocusDB)
{
	say("focus size %g off-focus %g dB", focusSize, offFocusDB);
}

void Decoder_setControlHost(const char *host)
{
	snprintf(host_, sizeof host_, "%s", host);
	say("control host %s", host_);
}

void Decoder_setControlPort(unsigned short port)
{
	port_ = port;
	say("control port %u", port_);
}
