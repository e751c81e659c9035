/*
 * Stand-in for the native body-tracking runtime (libnuitrack.so) that NativeImporter loads.
 * It has no sensor: it makes its frames from its own frame counter and from the state that a
 * caller set (config values, mirror, tracked users, control status), so that every function of
 * NativeImporter can be called and its results checked.
 *
 * The scene: users 1 and 2 appear on the first update, user 2 leaves after frame 3.
 * User 1 has both hands, an occlusion and a frame-border issue (left and top);
 * user 2 has no left hand and no issues.
 */
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { OK, EXCEPTION, TERMINATE, BAD_CONFIG_VALUE, CONFIG_NOT_FOUND, MODULE_NOT_FOUND,
	LICENSE_NOT_ACQUIRED, MODULE_NOT_INITIALIZED, MODULE_NOT_STARTED };
enum { DEPTH, USERS, SKELETON, GESTURES, HANDS };

typedef struct { float x, y, z; } Vector3;
typedef struct { int type; float confidence; Vector3 real, proj; float orient[9]; } Joint;
typedef struct { float top, bottom, left, right; } BoundingBox;
typedef struct { int id; Vector3 real, proj; BoundingBox box; float occlusion; } User;
typedef struct { int fps, xres, yres; float hfov; } OutputMode;
typedef struct { int user_id, type; } Gesture;
typedef struct { int user_id, state; } UserState;
typedef struct { int type, progress; } GestureState;
typedef struct { float x, y; int click; unsigned int pressure; } HandContent;

typedef void (*DataCallback)(void *data);
typedef void (*UserIdCallback)(int id);
typedef void (*ModuleUserCallback)(void *module, int id);

typedef struct Module {
	int kind;
	DataCallback update, states_changed, gestures_update;
	UserIdCallback new_user, lost_user;
	ModuleUserCallback new_skeleton_user, lost_skeleton_user;
	int mirror, auto_tracking, num_active, control;
	int known[3], tracked[3], state[3]; /* by user id 1..2 */
	struct Module *next;
} Module;

/* One data object for every kind of frame; the getters read the fields of their kind. */
typedef struct {
	unsigned long long id, timestamp;
	int rows, cols, mirror, control, count;
	int users[2];
	unsigned short *pixels;
	UserState changes[2];
	int skeleton_ids[2];
} Frame;

#define ROWS 48
#define COLS 64
#define MAX_USERS 2

static int initialized, running;
static unsigned long long frame_no;
static Module *modules;
static DataCallback issue_callback;
static char config_keys[32][128], config_values[32][256];
static int config_count;
static const OutputMode mode = { 30, COLS, ROWS, 1.0f };

/* Users present in the current frame. */
static int present(int id) { return frame_no > 0 && (id == 1 || (id == 2 && frame_no <= 3)); }

static Frame *new_frame(const Module *m)
{
	Frame *f = calloc(1, sizeof(Frame));
	f->id = frame_no;
	f->timestamp = frame_no * 33333ULL;
	f->rows = ROWS;
	f->cols = COLS;
	f->mirror = m ? m->mirror : 0;
	f->control = m ? m->control : 0;
	for (int id = 1; id <= MAX_USERS; id++)
		if (present(id))
			f->users[f->count++] = id;
	return f;
}

static void destroy_frame(void *data)
{
	Frame *f = data;
	if (f) {
		free(f->pixels);
		free(f);
	}
}

/* ---- CONFIG ---- */

int nuitrack_Initialize(void)
{
	initialized = 1;
	return OK;
}

static int find_key(const char *key)
{
	for (int i = 0; i < config_count; i++)
		if (strcmp(config_keys[i], key) == 0)
			return i;
	return -1;
}

int nuitrack_SetConfigValue(const char *key, const char *value)
{
	if (!initialized)
		return MODULE_NOT_INITIALIZED;
	int i = find_key(key);
	if (i < 0) {
		if (config_count == 32 || strlen(key) >= 128)
			return EXCEPTION;
		i = config_count++;
		strcpy(config_keys[i], key);
	}
	if (strlen(value) >= 256)
		return BAD_CONFIG_VALUE;
	strcpy(config_values[i], value);
	return OK;
}

int nuitrack_GetConfigValue(const char *key, char *buffer, int size)
{
	if (!initialized)
		return MODULE_NOT_INITIALIZED;
	int i = find_key(key);
	if (i < 0)
		return CONFIG_NOT_FOUND;
	snprintf(buffer, size, "%s", config_values[i]);
	return OK;
}

/* ---- ENGINE ---- */

int nuitrack_Run(void)
{
	if (!initialized)
		return MODULE_NOT_INITIALIZED;
	running = 1;
	return OK;
}

static void update_module(Module *m);

static int update(Module *only)
{
	if (!initialized)
		return MODULE_NOT_INITIALIZED;
	if (!running)
		return MODULE_NOT_STARTED;
	frame_no++;
	for (Module *m = modules; m; m = m->next)
		if (!only || m == only)
			update_module(m);
	if (!only && issue_callback)
		issue_callback(new_frame(NULL));
	return OK;
}

int nuitrack_Update(void) { return update(NULL); }

int nuitrack_SyncUpdate(void *module)
{
	return module ? update(module) : MODULE_NOT_FOUND;
}

/* A frame is always ready, so waiting for one is the same as taking it. */
int nuitrack_WaitSyncUpdate(void *module) { return nuitrack_SyncUpdate(module); }

int nuitrack_Release(void)
{
	while (modules) {
		Module *next = modules->next;
		free(modules);
		modules = next;
	}
	issue_callback = NULL;
	initialized = running = 0;
	frame_no = 0;
	config_count = 0;
	return OK;
}

/* ---- MODULES ---- */

static int create(int kind, void **ptr)
{
	*ptr = NULL;
	if (!initialized)
		return MODULE_NOT_INITIALIZED;
	Module *m = calloc(1, sizeof(Module));
	m->kind = kind;
	m->auto_tracking = 1;
	m->num_active = MAX_USERS;
	m->next = modules;
	modules = m;
	*ptr = m;
	return OK;
}

static void destroy(void *module)
{
	for (Module **p = &modules; *p; p = &(*p)->next)
		if (*p == module) {
			*p = ((Module *)module)->next;
			free(module);
			return;
		}
}

static float focal(void) { return (mode.xres / 2.0f) / tanf(mode.hfov / 2); }

static Vector3 to_real(float x, float y, float z)
{
	Vector3 r = { (x - mode.xres / 2.0f) * z / focal(), (mode.yres / 2.0f - y) * z / focal(), z };
	return r;
}

static Vector3 to_proj(Vector3 r)
{
	Vector3 p = { mode.xres / 2.0f + r.x * focal() / r.z, mode.yres / 2.0f - r.y * focal() / r.z, r.z };
	return p;
}

/* The data of a module's update: depth, user labels, or the tracked skeletons. */
static Frame *make_data(Module *m)
{
	Frame *f = new_frame(m);
	if (m->kind == DEPTH || m->kind == USERS) {
		f->pixels = calloc(ROWS * COLS, sizeof(unsigned short));
		for (int r = 0; r < ROWS; r++)
			for (int c = 0; c < COLS; c++)
				if (m->kind == DEPTH)
					f->pixels[r * COLS + c] = 1000 + frame_no + (m->mirror ? COLS - 1 - c : c);
				else /* user 1 stands in columns 8 to 23, user 2 in 40 to 55 */
					for (int i = 0; i < f->count; i++)
						if (r >= 10 && c >= 32 * f->users[i] - 24 && c < 32 * f->users[i] - 8)
							f->pixels[r * COLS + c] = f->users[i];
	}
	if (m->kind == SKELETON) {
		int n = 0;
		for (int i = 0; i < f->count; i++)
			if (m->tracked[f->users[i]] && n < m->num_active)
				f->users[n++] = f->users[i];
		f->count = n;
	}
	return f;
}

/* Fires the callbacks of one module for the current frame. */
static void update_module(Module *m)
{
	int changes = 0;
	UserState change[MAX_USERS];
	for (int id = 1; id <= MAX_USERS; id++) {
		int now = present(id);
		if (now != m->known[id]) {
			m->known[id] = now;
			if (m->kind == USERS && (now ? m->new_user : m->lost_user))
				(now ? m->new_user : m->lost_user)(id);
			if (m->kind == SKELETON) {
				m->tracked[id] = now && m->auto_tracking;
				if (now ? m->new_skeleton_user : m->lost_skeleton_user)
					(now ? m->new_skeleton_user : m->lost_skeleton_user)(m, id);
			}
		}
		int state = !now ? 0 : m->control ? 2 : 1; /* UserIsAbsent, UserInScene, UserActive */
		if (m->kind == GESTURES && state != m->state[id]) {
			m->state[id] = state;
			change[changes].user_id = id;
			change[changes++].state = state;
		}
	}
	if (changes && m->states_changed) {
		Frame *f = new_frame(m);
		f->count = changes;
		memcpy(f->changes, change, sizeof(change));
		m->states_changed(f);
	}
	if (m->kind == GESTURES && m->gestures_update)
		m->gestures_update(new_frame(m));
	if (m->update && (m->kind != GESTURES || m->control))
		m->update(make_data(m));
}

/* ---- DEPTH_SENSOR ---- */

int nuitrack_CreateDepthSensor(void **ptr) { return create(DEPTH, ptr); }
void nuitrack_DestroyDepthSensor(void *m) { destroy(m); }
void nuitrack_GetDepthSensorOutputMode(void *m, OutputMode *out) { *out = mode; }
Vector3 nuitrack_ConvertProjToRealCoordsXYZ(void *m, int x, int y, unsigned short depth) { return to_real(x, y, depth); }
Vector3 nuitrack_ConvertProjToRealCoordsVector3(void *m, Vector3 p) { return to_real(p.x, p.y, p.z); }
Vector3 nuitrack_ConvertRealToProjCoordsXYZ(void *m, float x, float y, float z) { Vector3 r = { x, y, z }; return to_proj(r); }
Vector3 nuitrack_ConvertRealToProjCoordsVector3(void *m, Vector3 r) { return to_proj(r); }
unsigned char nuitrack_IsDepthSensorMirror(void *m) { return ((Module *)m)->mirror; }
void nuitrack_SetDepthSensorMirror(void *m, int mirror) { ((Module *)m)->mirror = mirror; }
void nuitrack_OnDepthSensorUpdate(void *m, DataCallback cb) { ((Module *)m)->update = cb; }

void *nuitrack_GetDepthSensorData(void *m) { return make_data(m); }
void nuitrack_DestroyDepthSensorData(void *f) { destroy_frame(f); }
int nuitrack_GetDepthFrameRows(Frame *f) { return f->rows; }
int nuitrack_GetDepthFrameCols(Frame *f) { return f->cols; }
unsigned long long nuitrack_GetDepthFrameID(Frame *f) { return f->id; }
unsigned long long nuitrack_GetDepthFrameTimestamp(Frame *f) { return f->timestamp; }
void *nuitrack_GetDepthFrameData(Frame *f) { return f->pixels; }

/* ---- USER_TRACKER ---- */

static User user_of(int id)
{
	User u = { id, { id == 1 ? -500 : 500, 0, 2000 }, { 0 }, { 10 / (float)ROWS, 1, (32 * id - 24) / (float)COLS, (32 * id - 8) / (float)COLS }, id == 1 ? 0.25f : 0 };
	u.proj = to_proj(u.real);
	u.proj.x /= COLS;
	u.proj.y /= ROWS;
	return u;
}

int nuitrack_CreateUserTracker(void **ptr) { return create(USERS, ptr); }
void nuitrack_DestroyUserTracker(void *m) { destroy(m); }
float nuitrack_GetUserTrackerProcessingTime(void *m) { return 0; }
void nuitrack_OnUserTrackerUpdate(void *m, DataCallback cb) { ((Module *)m)->update = cb; }
void nuitrack_UserTrackerOnNewUser(void *m, UserIdCallback cb) { ((Module *)m)->new_user = cb; }
void nuitrack_UserTrackerOnLostUser(void *m, UserIdCallback cb) { ((Module *)m)->lost_user = cb; }
void *nuitrack_GetUserTrackerData(void *m) { return make_data(m); }
void nuitrack_DestroyUserTrackerData(void *f) { destroy_frame(f); }
int nuitrack_GetUserFrameRows(Frame *f) { return f->rows; }
int nuitrack_GetUserFrameCols(Frame *f) { return f->cols; }
unsigned long long nuitrack_GetUserFrameID(Frame *f) { return f->id; }
unsigned long long nuitrack_GetUserFrameTimestamp(Frame *f) { return f->timestamp; }
void *nuitrack_GetUserFrameData(Frame *f) { return f->pixels; }
int nuitrack_GetUserFrameNumUsers(Frame *f) { return f->count; }
void nuitrack_GetUserFrameUser(Frame *f, int index, User *out) { *out = user_of(f->users[index]); }
void nuitrack_GetUserFrameFloor(Frame *f, Vector3 *out) { Vector3 v = { 0, -1000, 2000 }; *out = v; }
void nuitrack_GetUserFrameFloorNormal(Frame *f, Vector3 *out) { Vector3 v = { 0, 1, 0 }; *out = v; }

/* ---- SKELETON_TRACKER ---- */

int nuitrack_CreateSkeletonTracker(void **ptr) { return create(SKELETON, ptr); }
void nuitrack_DestroySkeletonTracker(void *m) { destroy(m); }
unsigned char nuitrack_IsAutoTracking(void *m) { return ((Module *)m)->auto_tracking; }
void nuitrack_SetAutoTracking(void *m, int on) { ((Module *)m)->auto_tracking = on; }

unsigned char nuitrack_IsTracking(void *m, int id) { return id >= 1 && id <= MAX_USERS && ((Module *)m)->tracked[id]; }

void nuitrack_StartTracking(void *m, int id)
{
	if (id >= 1 && id <= MAX_USERS && present(id))
		((Module *)m)->tracked[id] = 1;
}

void nuitrack_StopTracking(void *m, int id)
{
	if (id >= 1 && id <= MAX_USERS)
		((Module *)m)->tracked[id] = 0;
}

void nuitrack_SetNumActiveUsers(void *m, int n) { ((Module *)m)->num_active = n; }
float nuitrack_GetSkeletonTrackerProcessingTime(void *m) { return 0; }
void nuitrack_OnNewUser(void *m, ModuleUserCallback cb) { ((Module *)m)->new_skeleton_user = cb; }
void nuitrack_OnLostUser(void *m, ModuleUserCallback cb) { ((Module *)m)->lost_skeleton_user = cb; }
void nuitrack_OnSkeletonUpdate(void *m, DataCallback cb) { ((Module *)m)->update = cb; }
void *nuitrack_GetSkeletonTrackerData(void *m) { return make_data(m); }
void nuitrack_DestroySkeletonTrackerData(void *f) { destroy_frame(f); }
int nuitrack_GetNumUsers(Frame *f) { return f->count; }
int nuitrack_GetSkeletonID(Frame *f, int index) { return f->users[index]; }

/* Joint j of user id stands at (100 id + 10 j, frame counter, 2000) mm, upright. */
void nuitrack_GetSkeletonJoint(Frame *f, int index, int j, Joint *out)
{
	Joint joint = { j, j ? 1.0f : 0, { 100 * f->users[index] + 10 * j, f->id, 2000 }, { 0 }, { 1, 0, 0, 0, 1, 0, 0, 0, 1 } };
	joint.proj = to_proj(joint.real);
	joint.proj.x /= COLS;
	joint.proj.y /= ROWS;
	*out = joint;
}

/* ---- GESTURE_RECOGNIZER ---- */
/* With the control status on, users are active and each makes gesture (frame + id) % 6. */

int nuitrack_CreateGestureRecognizer(void **ptr) { return create(GESTURES, ptr); }
void nuitrack_DestroyGestureRecognizer(void *m) { destroy(m); }
float nuitrack_GetGestureRecognizerProcessingTime(void *m) { return 0; }
void nuitrack_UserGesturesSetControlStatus(void *m, int on) { ((Module *)m)->control = on; }
void nuitrack_OnNewGestures(void *m, DataCallback cb) { ((Module *)m)->update = cb; }
void nuitrack_DestroyGestureRecognizerData(void *f) { destroy_frame(f); }
unsigned long long nuitrack_GetUserGesturesTimestamp(Frame *f) { return f->timestamp; }
int nuitrack_GetUserGesturesNumGestures(Frame *f) { return f->count; }

void nuitrack_GetUserGesture(Frame *f, int index, Gesture *out)
{
	out->user_id = f->users[index];
	out->type = (f->id + f->users[index]) % 6;
}

void nuitrack_OnUsersStateChanged(void *m, DataCallback cb) { ((Module *)m)->states_changed = cb; }
unsigned long long nuitrack_GetUsersStateChangesTimestamp(Frame *f) { return f->timestamp; }
int nuitrack_GetNumUsersStateChanges(Frame *f) { return f->count; }
void nuitrack_GetUserStateChange(Frame *f, int index, UserState *out) { *out = f->changes[index]; }
void nuitrack_DestroyUsersStateChanges(void *f) { destroy_frame(f); }
void nuitrack_OnGesturesUpdate(void *m, DataCallback cb) { ((Module *)m)->gestures_update = cb; }
unsigned long long nuitrack_GetUsersGesturesStateTimestamp(Frame *f) { return f->timestamp; }
int nuitrack_GetNumUsersGestures(Frame *f) { return f->count; }

void nuitrack_GetUserStateData(Frame *f, int index, UserState *out)
{
	out->user_id = f->users[index];
	out->state = f->control ? 2 : 1;
}

void nuitrack_DestroyUsersStateData(void *f) { destroy_frame(f); }
int nuitrack_GetNumUserGestureState(Frame *f, int index) { return f->control ? 1 : 0; }

/* The gesture under way, its progress growing with the frames. */
void nuitrack_GetUserGestureState(Frame *f, int index, int j, GestureState *out)
{
	out->type = (f->id + f->users[index]) % 6;
	out->progress = f->id * 10 % 100;
}

/* ---- HAND_TRACKER ---- */
/* An absent hand has negative coordinates. */

int nuitrack_CreateHandTracker(void **ptr) { return create(HANDS, ptr); }
void nuitrack_DestroyHandTracker(void *m) { destroy(m); }
float nuitrack_GetHandTrackerProcessingTime(void *m) { return 0; }
void nuitrack_OnHandTrackerUpdate(void *m, DataCallback cb) { ((Module *)m)->update = cb; }
unsigned long long nuitrack_GetHandTrackerDataTimestamp(Frame *f) { return f->timestamp; }
int nuitrack_HandTrackerGetNumUsers(Frame *f) { return f->count; }

void nuitrack_HandTrackerGetUserHands(Frame *f, int index, int *id, HandContent *left, HandContent *right)
{
	*id = f->users[index];
	HandContent l = { 0.25f * *id, 0.5f, f->id % 2 == 0, f->id * 10 }, r = { 0.25f * *id + 0.125f, 0.5f, 0, 0 }, absent = { -1, -1, 0, 0 };
	*left = *id == 2 ? absent : l;
	*right = r;
}

void nuitrack_DestroyHandTrackerData(void *f) { destroy_frame(f); }

/* ---- ISSUE_TRACKER ---- */

void nuitrack_OnIssueTrackerUpdate(DataCallback cb) { issue_callback = cb; }

static int has_issues(Frame *f, int id) { return id == 1 && f->count > 0; }

unsigned char nuitrack_GetOcclusionIssue(Frame *f, int id) { return has_issues(f, id); }

void nuitrack_GetFrameBorderIssue(Frame *f, int id, unsigned char *left, unsigned char *right, unsigned char *top)
{
	*left = *top = has_issues(f, id);
	*right = 0;
}

void nuitrack_DestroyIssueTrackerData(void *f) { destroy_frame(f); }
