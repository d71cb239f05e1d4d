/*
 * Stand-in for the game's iOS plug-in code over the iOS frameworks (AVAudioPlayer, Game Center,
 * StoreKit, the ads SDK, UIApplication and the app delegate, AdSupport, NSBundle), linked into the
 * app as "__Internal" (lib__Internal.so). The functions after "Controls" are the host's: what a
 * user or iOS does. Strings handed back stay owned here.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef void (*void_callback)(void);
typedef void (*string_callback)(const char*);

static void copy(char* to, size_t size, const char* from)
{
	snprintf(to, size, "%s", from ? from : "");
}

static void replace(char** to, const char* from)
{
	free(*to);
	*to = from ? strdup(from) : NULL;
}

static void call(void_callback cb)
{
	if (cb)
	{
		cb();
	}
}

/* Crash */

void NativeCrash(void)
{
	abort();
}

/* Audio: one player */

static int music_loaded, music_playing;

void IOSAudioPlayerInit(void)
{
	music_loaded = music_playing = 0;
}

void IOSAudioPlayerPlayMusic(const char* path, int loop, float volume)
{
	FILE* file = fopen(path, "rb");
	music_loaded = music_playing = file != NULL;
	if (!file)
	{
		printf("IOSAudioPlayer: cannot open %s\n", path);
		return;
	}
	fclose(file);
	printf("IOSAudioPlayer: playing %s, loop %d, volume %.2f\n", path, loop, volume);
}

void IOSAudioPlayerStopMusic(void)
{
	music_playing = 0;
}

int IOSAudioPlayerIsPlayingMusic(void)
{
	return music_playing;
}

void IOSAudioPlayerPauseMusic(void)
{
	music_playing = 0;
}

void IOSAudioPlayerResumeMusic(void)
{
	music_playing = music_loaded;
}

void IOSAudioPlayerSetMusicVolume(float volume)
{
	printf("IOSAudioPlayer: volume %.2f\n", volume);
}

/* Game Center */

typedef void (*signature_callback)(int success, const char* publicKeyUrl, const char* signatureBase64, const char* saltBase64, uint64_t timestamp);

static void_callback gc_auth_changed;
static signature_callback gc_signature_generated;
static char gc_id[256], gc_alias[256], gc_display_name[256];
static int gc_has_account, gc_signed_in, gc_login_view;

void IOSGameCenterInit(void_callback authChanged, signature_callback signatureGenerated)
{
	gc_auth_changed = authChanged;
	gc_signature_generated = signatureGenerated;
}

void IOSGameCenterDestroy(void)
{
	gc_auth_changed = NULL;
	gc_signature_generated = NULL;
}

void IOSGameCenterAuthenticateWithoutUI(void)
{
	gc_login_view = !gc_signed_in;
	call(gc_auth_changed);
}

int IOSGameCenterHasLoginViewController(void)
{
	return gc_login_view;
}

/* The user logs in with the device's account; with none, the view is dismissed. */
void IOSGameCenterShowLoginView(void)
{
	gc_login_view = 0;
	gc_signed_in = gc_has_account;
	call(gc_auth_changed);
}

int IOSGameCenterIsAuthenticated(void)
{
	return gc_signed_in;
}

const char* IOSGameCenterGetLocalPlayerID(void)
{
	return gc_id;
}

const char* IOSGameCenterGetLocalPlayerDisplayName(void)
{
	return gc_display_name;
}

const char* IOSGameCenterGetLocalPlayerAlias(void)
{
	return gc_alias;
}

/* n bytes derived from text (FNV-1a), standing in for a key that signs */
static void derive(const char* text, unsigned char* out, int n)
{
	uint64_t hash = 14695981039346656037ULL;
	for (int i = 0; i < n; i++)
	{
		for (const char* c = text; *c; c++)
		{
			hash = (hash ^ (unsigned char)*c) * 1099511628211ULL;
		}
		hash = (hash ^ (uint64_t)i) * 1099511628211ULL;
		out[i] = (unsigned char)(hash >> 56);
	}
}

static void base64(const unsigned char* in, int n, char* out)
{
	static const char digits[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
	for (int i = 0; i < n; i += 3)
	{
		uint32_t v = (uint32_t)in[i] << 16 | (i + 1 < n ? in[i + 1] << 8 : 0) | (i + 2 < n ? in[i + 2] : 0);
		*out++ = digits[v >> 18 & 63];
		*out++ = digits[v >> 12 & 63];
		*out++ = i + 1 < n ? digits[v >> 6 & 63] : '=';
		*out++ = i + 2 < n ? digits[v & 63] : '=';
	}
	*out = 0;
}

const char* IOSGameCenterGenerateIdentityVerificationSignature(void)
{
	if (!gc_signature_generated)
	{
		return NULL;
	}
	if (!gc_signed_in)
	{
		gc_signature_generated(0, NULL, NULL, NULL, 0);
		return NULL;
	}
	struct timespec now;
	clock_gettime(CLOCK_REALTIME, &now);
	uint64_t timestamp = (uint64_t)now.tv_sec * 1000 + now.tv_nsec / 1000000;
	char text[512], salt[16], signature[512];
	unsigned char bytes[256];
	snprintf(text, sizeof text, "salt %s %llu", gc_id, (unsigned long long)timestamp);
	derive(text, bytes, 4);
	base64(bytes, 4, salt);
	snprintf(text, sizeof text, "%s %llu %s", gc_id, (unsigned long long)timestamp, salt);
	derive(text, bytes, 256);
	base64(bytes, 256, signature);
	gc_signature_generated(1, "https://static.gc.apple.com/public-key/gc-prod-4.cer", signature, salt, timestamp);
	return NULL;
}

/* App Store: answers unpaid */

typedef void (*product_info_callback)(const char* productId, const char* formattedPrice, const char* price, const char* currency, const char* locale);
typedef void (*payment_failed_callback)(const char* productId, const char* transactionId, int error);
enum store_error { CLIENT_INVALID, PAYMENT_CANCELLED, PAYMENT_INVALID, PAYMENT_NOT_ALLOWED };

static product_info_callback store_product_info;
static payment_failed_callback store_payment_failed;
static void_callback store_restore_finished;
static struct product { char id[128], price[32], currency[16], locale[32]; } products[64];
static int product_count;

void IOSAppStoreBillingInit(product_info_callback productInfo, void_callback beforePurchased, void* purchased, payment_failed_callback paymentFailed, void_callback restoreFinished, string_callback promo)
{
	store_product_info = productInfo;
	store_payment_failed = paymentFailed;
	store_restore_finished = restoreFinished;
}

void IOSAppStoreBillingDestroy(void)
{
	store_product_info = NULL;
	store_payment_failed = NULL;
	store_restore_finished = NULL;
}

void IOSAppStoreBillingRequestPrices(const char** productIds, int size)
{
	for (int i = 0; i < size; i++)
	{
		for (int p = 0; p < product_count && store_product_info; p++)
		{
			if (!strcmp(productIds[i], products[p].id))
			{
				char formatted[64];
				snprintf(formatted, sizeof formatted, "%s %s", products[p].price, products[p].currency);
				store_product_info(products[p].id, formatted, products[p].price, products[p].currency, products[p].locale);
			}
		}
	}
}

void IOSAppStoreBillingCancelRequestPrices(void)
{
}

int IOSAppStoreBillingCanMakePayments(void)
{
	return 0;
}

void IOSAppStoreBillingRequestPayment(const char* productId)
{
	if (store_payment_failed)
	{
		store_payment_failed(productId, NULL, PAYMENT_NOT_ALLOWED);
	}
}

/* No payment is ever made, so every transaction is unknown. */
void IOSAppStoreBillingFinalizePayment(const char* productId, const char* transactionId)
{
}

void IOSAppStoreBillingRestoreCompletedTransactions(void)
{
	if (store_restore_finished)
	{
		store_restore_finished();
	}
}

/* Video ads */

typedef void (*ad_finished_callback)(const char* placementId, int shown);

static string_callback ad_ready, ad_started, ad_clicked;
static ad_finished_callback ad_finished;
static int ads_initialized, user_clicks_ads;

int IOSUnityAdsIsSupported(void)
{
	return 1;
}

void IOSUnityAdsInitialize(string_callback ready, string_callback started, ad_finished_callback finished, string_callback clicked, const char* gameId, int testMode)
{
	ad_ready = ready;
	ad_started = started;
	ad_finished = finished;
	ad_clicked = clicked;
	ads_initialized = 1;
	ad_ready("video");
	ad_ready("rewardedVideo");
}

int IOSUnityAdsIsReady(const char* placementId)
{
	return ads_initialized && (!strcmp(placementId, "video") || !strcmp(placementId, "rewardedVideo"));
}

void IOSUnityAdsShowAd(const char* placementId)
{
	if (!ads_initialized)
	{
		return;
	}
	int ready = IOSUnityAdsIsReady(placementId);
	if (ready)
	{
		ad_started(placementId);
		if (user_clicks_ads)
		{
			ad_clicked(placementId);
		}
	}
	ad_finished(placementId, ready);
}

/* Background tasks */

typedef void (*task_expiring_callback)(uint32_t taskId);

static struct task { uint32_t id; task_expiring_callback expiring; } tasks[64];
static int task_count;
static uint32_t last_task_id;

uint32_t IOSBeginBackgroundTask(task_expiring_callback expiring)
{
	if (task_count == 64)
	{
		return 0;
	}
	tasks[task_count].id = ++last_task_id;
	tasks[task_count++].expiring = expiring;
	return last_task_id;
}

void IOSEndBackgroundTask(uint32_t taskId)
{
	for (int i = 0; i < task_count; i++)
	{
		if (tasks[i].id == taskId)
		{
			tasks[i] = tasks[--task_count];
			return;
		}
	}
}

/* Advertising id and App Store receipt */

const char* IOSGetIDFA(void)
{
	static char idfa[37];
	if (!idfa[0])
	{
		unsigned char bytes[16];
		FILE* random = fopen("/dev/urandom", "rb");
		fread(bytes, 1, sizeof bytes, random);
		fclose(random);
		bytes[6] = (bytes[6] & 0x0F) | 0x40;
		bytes[8] = (bytes[8] & 0x3F) | 0x80;
		char* out = idfa;
		for (int i = 0; i < 16; i++)
		{
			out += sprintf(out, (i == 4 || i == 6 || i == 8 || i == 10) ? "-%02X" : "%02X", bytes[i]);
		}
	}
	return idfa;
}

const char* IOSNSBundle_GetBase64EncodedAppStoreReceipt(void)
{
	return NULL;
}

/* UIApplication: badge, local notifications, URLs, app state */

enum app_state { INACTIVE, ACTIVE, BACKGROUND };

static struct notification { char* user_info; char* body; float seconds; int badge; } notifications[64];
static int notification_count, badge_number;
static enum app_state app_state = INACTIVE;

static void drop_notification(int index)
{
	free(notifications[index].user_info);
	free(notifications[index].body);
	memmove(&notifications[index], &notifications[index + 1], (size_t)(--notification_count - index) * sizeof notifications[0]);
}

/* The raw JSON text of the value of key in a flat JSON object, or NULL; its length goes to length. */
static const char* json_value(const char* json, const char* key, int* length)
{
	size_t key_length = strlen(key);
	for (const char* quote = strchr(json, '"'); quote; quote = strchr(quote + 1, '"'))
	{
		const char* value = quote + key_length + 2;
		if (strncmp(quote + 1, key, key_length) || quote[key_length + 1] != '"')
		{
			continue;
		}
		value += strspn(value, " \t\r\n");
		if (*value != ':')
		{
			continue;
		}
		value += 1 + strspn(value + 1, " \t\r\n");
		const char* end = value;
		if (*end == '"')
		{
			for (end++; *end && *end != '"'; end++)
			{
				end += *end == '\\' && end[1];
			}
			end += *end == '"';
		}
		else
		{
			end += strcspn(end, ",} \t\r\n");
		}
		*length = (int)(end - value);
		return value;
	}
	return NULL;
}

void IOSUIApplication_SetApplicationIconBadgeNumber(int badgeNumber)
{
	badge_number = badgeNumber;
}

void IOSUIApplication_CancelAllLocalNotifications(void)
{
	while (notification_count > 0)
	{
		drop_notification(0);
	}
}

void IOSUIApplication_ScheduleLocalNotification(const char* userInfoJson, const char* alertBody, float afterSeconds, int badgeNumber)
{
	if (notification_count == 64)
	{
		return;
	}
	struct notification* n = &notifications[notification_count++];
	n->user_info = strdup(userInfoJson ? userInfoJson : "{}");
	n->body = strdup(alertBody ? alertBody : "");
	n->seconds = afterSeconds;
	n->badge = badgeNumber;
}

void IOSUIApplication_PrintLocalNotifications(void)
{
	printf("%d local notifications\n", notification_count);
	for (int i = 0; i < notification_count; i++)
	{
		printf("  in %.0f s, badge %d: %s %s\n", notifications[i].seconds, notifications[i].badge, notifications[i].body, notifications[i].user_info);
	}
}

int IOSUIApplication_IsApplicationStateInactive(void)
{
	return app_state == INACTIVE;
}

int IOSUIApplication_CanOpenUrl(const char* url)
{
	return !strncmp(url, "http://", 7) || !strncmp(url, "https://", 8);
}

void IOSUIApplication_OpenUrl(const char* url)
{
	printf("open URL %s\n", url);
}

void IOSUIApplication_CancelLocalNotification(const char* key, const char* value)
{
	for (int i = notification_count - 1; i >= 0; i--)
	{
		int length;
		const char* found = json_value(notifications[i].user_info, key, &length);
		int quoted = found && *found == '"';
		if (found && length - 2 * quoted == (int)strlen(value) && !strncmp(found + quoted, value, strlen(value)))
		{
			drop_notification(i);
		}
	}
}

const char* IOSUIApplication_GetActiveLocalNotificationsUserInfoValues(const char* key)
{
	static char* values;
	size_t size = 3;
	for (int i = 0; i < notification_count; i++)
	{
		size += strlen(notifications[i].user_info) + 1;
	}
	values = realloc(values, size);
	char* out = values;
	*out++ = '[';
	for (int i = 0; i < notification_count; i++)
	{
		int length;
		const char* found = json_value(notifications[i].user_info, key, &length);
		if (found)
		{
			out += sprintf(out, "%s%.*s", out[-1] == '[' ? "" : ",", length, found);
		}
	}
	strcpy(out, "]");
	return values;
}

/* The app delegate's events */

static void_callback settings_changed, entered_background, became_active, will_terminate;
static string_callback received_notification;
static int (*opened_url)(const char* sourceApplication);
static char *launch_user_info, *source_application;
static int safe_area_insets[4];

void IOSSetUserNotificationSettingsCallback(void_callback cb)
{
	settings_changed = cb;
}

void IOSSetApplicationDidReceiveLocalNotificationCallback(string_callback cb)
{
	received_notification = cb;
}

void IOSSetApplicationDidEnterBackgroundCallback(void_callback cb)
{
	entered_background = cb;
}

void IOSSetApplicationDidBecomeActiveCallback(void_callback cb)
{
	became_active = cb;
}

void IOSSetApplicationWillTerminateCallback(void_callback cb)
{
	will_terminate = cb;
}

void IOSSetApplicationOpenURLCallback(int (*cb)(const char* sourceApplication))
{
	opened_url = cb;
}

const char* IOSGetLaunchLocalNotificationUserInfo(void)
{
	return launch_user_info;
}

const char* IOSGetSourceApplication(void)
{
	return source_application;
}

int IOSGetSafeAreaInset(int sideIndex)
{
	return sideIndex >= 0 && sideIndex < 4 ? safe_area_insets[sideIndex] : 0;
}

/* Controls: what a user or iOS does */

/* The device's Game Center account: playerId NULL for none. */
void SetGameCenterAccount(const char* playerId, const char* alias, const char* displayName, int signedIn)
{
	gc_has_account = playerId != NULL;
	gc_signed_in = gc_has_account && signedIn;
	copy(gc_id, sizeof gc_id, playerId);
	copy(gc_alias, sizeof gc_alias, alias);
	copy(gc_display_name, sizeof gc_display_name, displayName);
	call(gc_auth_changed);
}

/* Puts a product into the App Store's catalogue, or replaces it. */
void SetStoreProduct(const char* productId, const char* price, const char* currency, const char* locale)
{
	int p = 0;
	while (p < product_count && strcmp(products[p].id, productId))
	{
		p++;
	}
	if (p == 64)
	{
		return;
	}
	product_count += p == product_count;
	copy(products[p].id, sizeof products[p].id, productId);
	copy(products[p].price, sizeof products[p].price, price);
	copy(products[p].currency, sizeof products[p].currency, currency);
	copy(products[p].locale, sizeof products[p].locale, locale);
}

/* Whether the user clicks each ad shown from then on. */
void SetUserClicksAds(int clicks)
{
	user_clicks_ads = clicks;
}

/* Background time runs out: every task still running expires. */
void ExpireBackgroundTime(void)
{
	while (task_count > 0)
	{
		struct task task = tasks[--task_count];
		task.expiring(task.id);
	}
}

void EnterBackground(void)
{
	app_state = BACKGROUND;
	call(entered_background);
}

void BecomeActive(void)
{
	app_state = ACTIVE;
	call(became_active);
}

void Terminate(void)
{
	call(will_terminate);
}

/* Another app opens this one; gives the app delegate's answer. */
int OpenFromApp(const char* sourceApplication)
{
	replace(&source_application, sourceApplication);
	int handled = opened_url ? opened_url(sourceApplication) : 0;
	printf("opened from %s: %s\n", sourceApplication, handled ? "handled" : "not handled");
	return handled;
}

/* The scheduled local notification due first arrives; gives 0 when none is scheduled. */
int DeliverLocalNotification(void)
{
	if (notification_count == 0)
	{
		return 0;
	}
	int first = 0;
	for (int i = 1; i < notification_count; i++)
	{
		first = notifications[i].seconds < notifications[first].seconds ? i : first;
	}
	char* userInfo = strdup(notifications[first].user_info);
	drop_notification(first);
	if (received_notification)
	{
		received_notification(userInfo);
	}
	free(userInfo);
	return 1;
}

void SetLaunchLocalNotification(const char* userInfoJson)
{
	replace(&launch_user_info, userInfoJson);
}

void ChangeNotificationSettings(void)
{
	call(settings_changed);
}

void SetSafeAreaInsets(int left, int top, int right, int bottom)
{
	safe_area_insets[0] = left;
	safe_area_insets[1] = top;
	safe_area_insets[2] = right;
	safe_area_insets[3] = bottom;
}

/* What the home screen shows as the app's badge. */
int BadgeNumber(void)
{
	return badge_number;
}
