/* Stand-in for Windows' WinMM.dll off Windows: only the two calls MeuTimer makes,
   timeSetEvent (periodic) and timeKillEvent, built into libWinMM.so. */
#include <dlfcn.h>
#include <pthread.h>
#include <stdlib.h>
#include <time.h>

typedef void (*handler_t)(unsigned id, unsigned msg, int *user, int rsv1, int rsv2);

struct timer { unsigned id; int delay; handler_t handler; int *user; volatile int killed; struct timer *next; };

static struct timer *timers;
static unsigned last_id;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static void *run(void *arg)
{
	struct timer *t = arg;
	struct timespec next;
	void *(*attach)(void *) = (void *(*)(void *)) dlsym(RTLD_DEFAULT, "mono_jit_thread_attach");
	if (attach)
		attach(NULL); /* as a background thread, so the process may end while the timer runs */
	clock_gettime(CLOCK_MONOTONIC, &next);
	for (;;) {
		next.tv_nsec += t->delay % 1000 * 1000000L;
		next.tv_sec += t->delay / 1000 + next.tv_nsec / 1000000000;
		next.tv_nsec %= 1000000000;
		while (clock_nanosleep(CLOCK_MONOTONIC, TIMER_ABSTIME, &next, NULL))
			;
		if (t->killed)
			break;
		t->handler(t->id, 0, t->user, 0, 0);
	}
	free(t);
	return NULL;
}

unsigned timeSetEvent(int delay, int resolution, handler_t handler, int *user, int type)
{
	pthread_t thread;
	struct timer *t;
	unsigned id;
	if (delay < 1 || !(t = calloc(1, sizeof *t)))
		return 0;
	t->delay = delay;
	t->handler = handler;
	t->user = user;
	pthread_mutex_lock(&lock);
	id = t->id = ++last_id;
	t->next = timers;
	timers = t;
	pthread_mutex_unlock(&lock);
	pthread_create(&thread, NULL, run, t);
	pthread_detach(thread);
	return id;
}

unsigned timeKillEvent(unsigned id)
{
	struct timer **p;
	pthread_mutex_lock(&lock);
	for (p = &timers; *p && (*p)->id != id; p = &(*p)->next)
		;
	struct timer *t = *p;
	if (t) {
		*p = t->next; /* unlinked first: the thread frees it once it sees killed */
		t->killed = 1;
	}
	pthread_mutex_unlock(&lock);
	return t ? 0 : 97; /* MMSYSERR_INVALPARAM */
}
