-- Rows only the tests need; loaded again before every run. The notification account is set up by hand in
-- production, as no endpoint sets notification_private.
DELETE FROM public.zalo_oa WHERE oa_id = 'test-oa-notification';
INSERT INTO public.zalo_oa (oa_id, app_id, access_token, refresh_token, secret_key, notification_private)
VALUES ('test-oa-notification', 'test-app-notification', 'access-n', 'refresh-n', 'secret-n', true);
